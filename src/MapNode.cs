/*
 * Displays one map cell, whose sprite follows the Normal or Selected state. UpdateView rebuilds
 * the people icons by cloning a hidden template child once per PeopleCount, then shows the node
 * type's name, grey for common types and black otherwise. nodeData must be set, normally through
 * SetNodeData, before UpdateView runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapNode : MonoBehaviour
{
    public Sprite NormalSprite;
    public Sprite SelectedSprite;

    public enum MapNodeState
    {
        Normal,
        Selected,
    }

    private MapNodeState currentState;

    public MapNodeState State
    {
        set
        {
            // The sprite changes only on a real state change. currentState starts as Normal, so
            // setting Normal first leaves the image untouched.
            if(value != currentState)
            {
                currentState = value;
                GetComponent<Image>().sprite = currentState == MapNodeState.Normal ? NormalSprite : SelectedSprite;
            }
        }

        get
        {
            return currentState;
        }
    }

    public MapData.MapNodeData nodeData;

    public void SetNodeData(MapData.MapNodeData node)
    {
        nodeData = node;
        UpdateView();
    }

    public void UpdateView()
    {
        var peopleRoot = transform.Find("People");
        var peopleItem = peopleRoot.GetChild(0);

        // Child 0 is the template and is kept, while earlier clones are removed. Destroy takes
        // effect at the end of the frame, so childCount stays steady during this loop.
        for (int i = 1; i < peopleRoot.childCount; i++)
        {
            Destroy(peopleRoot.GetChild(i).gameObject);
        }

        for (int i = 0; i < nodeData.PeopleCount; i++)
        {
            var go = Instantiate(peopleItem, peopleRoot);
            go.gameObject.SetActive(true);
        }

        var text = GetComponentInChildren<Text>();
        text.text = nodeData.NodeType.ToString();

        if(Utilty.IsCommonNode(nodeData.NodeType))
        {
            text.color = new Color(0.5f, 0.5f, 0.5f);
        }
        else
        {
            text.color = Color.black;
        }
    }
}
