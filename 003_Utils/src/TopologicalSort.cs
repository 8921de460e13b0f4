using System.Collections.Generic;
using UnityEngine;

#region Graph
public class TopologicalSort : MonoBehaviour
{
    /// <summary>
    /// Directed graph over vertices 0 to v-1; edge u to v means u must come before v in the order.
    /// </summary>
    public class Graph
    {
        private int v;
        private List<int>[] adj;
        public Graph(int v)     // Constructor
        {
            this.v = v;
            adj = new List<int>[v];
            for (int i = 0; i < v; i++)
            {
                adj[i] = new List<int>();
            }
        }

        // function to add an edge to graph
        public void AddEdge(int u, int v)
        {
            adj[u].Add(v);
        }

        // Returns list containing a topological 
        // sort for the given graph
        public List<int> TopologicalSort()
        {
            // Create a vector to store in-degrees of all
            // nodes. Initialize all in-degrees as 0.
            int[] in_degree = new int[v];

            // Traverse adjacency lists to fill
            // indegrees of vertices.  This step takes 
            // O(V+E) time
            for (int i = 0; i < v; i++)
            {
                for (int j = 0; j < adj[i].Count; j++)
                {
                    int node = adj[i][j];
                    in_degree[node]++;
                }
            }

            // Create an queue and enqueue all vertices with 
            // indegree 0
            Queue<int> q = new Queue<int>();
            for (int i = 0; i < v; i++)
            {
                if (in_degree[i] == 0)
                {
                    q.Enqueue(i);
                }
            }

            // Initialize count of visited vertices
            int cnt = 0;
            List<int> tos = new List<int>();

            // Each vertex is enqueued at most once, when its last incoming edge is removed.
            while (q.Count > 0)
            {
                // Extract front of queue (or perform dequeue) 
                // and add it to topological order
                int u = q.Dequeue();
                tos.Add(u);

                // Iterate through all its neighbouring nodes 
                // of dequeued node u and decrease their in-degree by 1
                for (int j = 0; j < adj[u].Count; j++)
                {
                    int node = adj[u][j];

                    // If in-degree becomes zero, add it to queue
                    if (--in_degree[node] == 0)
                    {
                        q.Enqueue(node);
                    }
                }
                cnt++;
            }

            // Check for cycle
            if (cnt != v)
            {
                Debug.LogError("There exists a cycle in the graph");
                return null;
            }

            return tos;
        }
    }
}
#endregion
