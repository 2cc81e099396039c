/*
 * Holds a grid map. Nodes is a 2D array where null means an empty cell, and Links stores four
 * direction flags per cell: 0 toward y+1, 1 toward x+1, 2 toward y-1 and 3 toward x-1. AddNode
 * grows the grid when given coordinates outside it, shifting old cells and StartPos so that
 * negative coordinates become index 0. SetLink writes the flags at both ends so IsLinked can read
 * either side, and Remove clears a node (except the start) and the flags pointing at it.
 * RandomPeopleCount and RandomItems then fill every existing node.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using Random = UnityEngine.Random;

public class MapData
{
    public MapNodeData[,] Nodes;
    public bool[,,] Links;
    public (int, int) StartPos;

    public int Width
    {
        get
        {
            return Nodes.GetLength(0);
        }
    }

    public int Height
    {
        get
        {
            return Nodes.GetLength(1);
        }
    }

    /// <summary>
    /// Starts as a 1×1 grid holding only the start node, with no links and the start at (0,0).
    /// </summary>
    public MapData()
    {
        Nodes = new[,] { { new MapNodeData { NodeType = NodeType.起点 } } };
        Links = new[,,] { { { false, false, false, false } } };
        StartPos = (0, 0);
    }

    public MapNodeData AddNode(int x, int y)
    {
        if (Nodes.GetLength(0) <= x || Nodes.GetLength(1) <= y || x < 0 || y < 0)
        {
            // A non-negative index needs a size of index+1, while a negative one widens that axis
            // by its magnitude. For example, width 3 with x = -2 gives width 5, and the old cells
            // shift right by xStart = 2.
            var nodes = new MapNodeData[Mathf.Max(Nodes.GetLength(0), x >= 0 ? x + 1 : Nodes.GetLength(0) - x), Mathf.Max(Nodes.GetLength(1), y >= 0 ? y + 1 : Nodes.GetLength(1) - y)];
            var links = new bool[nodes.GetLength(0), nodes.GetLength(1), 4];
            var xStart = x >= 0 ? 0 : -x;
            var yStart = y >= 0 ? 0 : -y;

            for (int i = 0; i < Nodes.GetLength(0); i++)
            {
                for (int j = 0; j < Nodes.GetLength(1); j++)
                {
                    nodes[xStart + i, yStart + j] = Nodes[i, j];
                    links[xStart + i, yStart + j, 0] = Links[i, j, 0];
                    links[xStart + i, yStart + j, 1] = Links[i, j, 1];
                    links[xStart + i, yStart + j, 2] = Links[i, j, 2];
                    links[xStart + i, yStart + j, 3] = Links[i, j, 3];
                }
            }

            // The start position moves with the shift so it still names the same node. Any
            // coordinates kept outside this object are off by (xStart, yStart) after a grow.
            StartPos = (StartPos.Item1 + xStart, StartPos.Item2 + yStart);
            Nodes = nodes;
            Links = links;
            // After a grow on the negative side, the requested cell sits at index 0 on that axis.
            x = x >= 0 ? x : 0;
            y = y >= 0 ? y : 0;
        }

        // Placing a node on an occupied cell throws rather than overwriting it.
        if (Nodes[x, y] != null)
        {
            throw new System.Exception("there is already one node at (" + x + "," + y + ")");
        }

        Nodes[x, y] = new MapNodeData();

        return Nodes[x, y];
    }

    public void SetLink(int fromX, int fromY, int toX, int toY, bool isLinked)
    {
        // Only orthogonally adjacent cells get linked, and any other pair is ignored. Both
        // coordinates must lie inside the grid.
        if (fromX == toX && fromY + 1 == toY)
        {
            Links[fromX, fromY, 0] = isLinked;
            Links[toX, toY, 2] = isLinked;
        }
        else if (fromX == toX && fromY - 1 == toY)
        {
            Links[fromX, fromY, 2] = isLinked;
            Links[toX, toY, 0] = isLinked;
        }
        else if (fromY == toY && fromX + 1 == toX)
        {
            Links[fromX, fromY, 1] = isLinked;
            Links[toX, toY, 3] = isLinked;
        }
        else if (fromY == toY && fromX - 1 == toX)
        {
            Links[fromX, fromY, 3] = isLinked;
            Links[toX, toY, 1] = isLinked;
        }
    }

    public bool IsLinked(int fromX, int fromY, int toX, int toY)
    {
        // Reads only the from cell's flag, relying on SetLink keeping both ends in step. Pairs
        // that are not adjacent return false.
        if (fromX == toX && fromY + 1 == toY)
        {
            return Links[fromX, fromY, 0];
        }
        else if (fromX == toX && fromY - 1 == toY)
        {
            return Links[fromX, fromY, 2];
        }
        else if (fromY == toY && fromX + 1 == toX)
        {
            return Links[fromX, fromY, 1];
        }
        else if (fromY == toY && fromX - 1 == toX)
        {
            return Links[fromX, fromY, 3];
        }

        return false;
    }

    public void Remove(int x, int y)
    {
        // The start node cannot be removed, so the call does nothing for it.
        if(x == StartPos.Item1 && y == StartPos.Item2)
        {
            return;
        }

        Nodes[x, y] = null;

        Links[x, y, 0] = false;
        Links[x, y, 1] = false;
        Links[x, y, 2] = false;
        Links[x, y, 3] = false;

        // Clears each neighbour's flag facing this cell, with edge checks that keep indices inside
        // the grid.
        if (x > 0)
        {
            Links[x - 1, y, 1] = false;
        }

        if (x < Nodes.GetLength(0) - 1)
        {
            Links[x + 1, y, 3] = false;
        }

        if (y > 0)
        {
            Links[x, y - 1, 0] = false;
        }

        if (y < Nodes.GetLength(1) - 1)
        {
            Links[x, y + 1, 2] = false;
        }
    }

    public void RandomPeopleCount()
    {
        foreach (var node in Nodes)
        {
            if(node == null)
            {
                continue;
            }

            // Draws a count from 0 to 8. At step i, the chance of stopping is probas[i] over the
            // mass still left, so P(count = i) equals probas[i]. The leftover 0.05 gives 8: step 0
            // stops with chance 0.1, then step 1 with 0.1/0.9.
            var probas = new[] { 0.1f, 0.1f, 0.13f, 0.15f, 0.17f, 0.12f, 0.1f, 0.08f };
            var total = 1f;
            var res = 0;

            for (int i = 0; i < probas.Length; i++)
            {
                if (Random.value < probas[i] / total)
                {
                    break;
                }

                total -= probas[i];
                res++;
            }

            node.PeopleCount = res;
        }
    }

    public void RandomItems()
    {
        foreach (var node in Nodes)
        {
            if (node == null)
            {
                continue;
            }

            // Each node's item list is replaced with a fresh draw for its type.
            node.Items = Items.RandomItemsByPlace(node.NodeType);
        }
    }

    public class MapNodeData
    {
        /// <summary>
        /// Serialized by enum name rather than by number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public NodeType NodeType;
        public int PeopleCount;
        public List<Item> Items;
    }

    public enum NodeType
    {
        未知,
        起点,

        路口,
        道路,
        街道,

        住宅,
        别墅,
        便利店,
        超市,
        水果店,
        菜市场,
        书店,
        服装店,
        ATM机,
        写字楼,
        酒店,
        停车场,
        公交站,

        银行,
        数码店,
        网吧,
        医院,
        工厂,
        金店,
        艺术馆,

        飞机场,
        军事基地,
    }
}
