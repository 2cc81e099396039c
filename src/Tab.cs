/*
 * Base panel; UpdateView redraws it and runs on each enable.
 */
using UnityEngine;

public class Tab : MonoBehaviour
{
    private void OnEnable()
    {
        UpdateView();
    }

    public virtual void UpdateView()
    {

    }
}
