/*
 * Holds the outcome of one search: its status, the links from start to goal, and every link popped
 * from the open set. GeneratePath rebuilds the path by walking previous pointers back from the
 * last link. Reset returns visited links to the pool and clears the rest for the next run. Every
 * link on the path was popped during the search, so it is also in visited; this is why Reset frees
 * links through visited and simply clears path.
 */
using System.Collections.Generic;
using MideTra.Utils;
using Game.Util;

namespace Game.Session.Board
{
    public class NavResult
    {
        public enum Status { NOTSTARTED, SUCCESS, FAILURE }

        public Status status;

        public List<SearchLink> path;
        public List<SearchLink> visited;


        public NavResult(int capacity)
        {
            path = new List<SearchLink>(capacity);
            visited = new List<SearchLink>(capacity);
        }

        /// <summary>
        /// Links whose IsReset is already true, meaning their source is INVALID_POS, are skipped so
        /// they are not freed a second time.
        /// </summary>
        public void Reset(ObjectPool<SearchLink> pool)
        {
            while (visited.Count > 0)
            {
                var visitnode = visited[visited.Count - 1];
                if (!visitnode.IsReset)
                {
                    pool.Free(visitnode);
                }
                visited.RemoveAt(visited.Count - 1);
            }
            status = Status.NOTSTARTED;
            path.Clear();
        }

        /// <summary>
        /// A null link means FAILURE with an empty path. Otherwise the chain is walked back and
        /// then reversed, so a chain C→B→A becomes the list [A, B, C].
        /// </summary>
        public void GeneratePath(SearchLink lastlink)
        {
            status = lastlink == null ? Status.FAILURE : Status.SUCCESS;

            while (lastlink != null)
            {
                path.Add(lastlink);
                lastlink = lastlink.previous;
            }
            path.ReverseInPlace();
        }
    } /* class NavResult */
} /* namespace Board */
