/*
 * Runs one A*-style search over the Nav range graph. Set fills in the inputs. Run clears every
 * node's search state, finds the target range and seeds the open set with a link at the source. It
 * then pops links, expanding first to every other node in the current range and then across the
 * current node's connectors, until a link lands in the target range. Any exception is logged and
 * reported as a failure, and the callback is called once per Run in every case. Reset returns
 * open-set and visited links to the manager's linkpool.
 */
using System;
using MideTra.Utils;
using Game.Util;
using Logger = Game.Logger;

namespace Game.Session.Board
{
    public class NavTask : IObjectPoolElement
    {
        public static readonly float DEFAULT_SPEED = 1.0f;
        public static readonly float DEFAULT_COST_MULTI = 1.0f;
        /// <summary>
        /// A neighbor whose accumulated cost g reaches this value is not added to the search.
        /// </summary>
        public static readonly float MAXPATHCOST = 4000f;
        public static readonly GridPos INVALID_POS = new GridPos(-1000, -1000);
        public static int OPENSET_CAP = 512;
 
        public NavManager manager;
        public GridPos source;
        public GridPos target;
        public Range targetrange;
        public int agentid;
        public Action<NavResult> callback;

        /// <summary>
        /// Fixed-size open set. opensetidx is the index of its top entry, and -1 means empty.
        /// Entries are kept ordered so the lowest f sits at the top index, the one popped next.
        /// </summary>
        public SearchLink[] openset;
        public int opensetidx;
        public NavResult result;


        public NavTask()
        {
            opensetidx = -1;
            openset = new SearchLink[OPENSET_CAP];
            result = new NavResult(512);
        }

        public void Set(NavManager manager, GridPos source, GridPos target, int agentid, Action<NavResult> callback)
        {
            this.manager = manager;
            this.source = source;
            this.target = target;
            this.agentid = agentid;
            this.callback = callback;
        }

        /// <summary>
        /// This reads manager.linkpool, so it must run while manager is still set; manager is
        /// cleared at the end.
        /// </summary>
        public void Reset()
        {
            result.Reset(manager.linkpool);
            targetrange = null;
            while (opensetidx >= 0)
            {
                SearchLink opennode = openset[opensetidx];
                manager.linkpool.Free(opennode);
                openset[opensetidx] = null;
                opensetidx--;
            }
            manager = null;
            source = INVALID_POS;
            target = INVALID_POS;
            agentid = 0;
            callback = null;
        }

        /// <summary>
        /// When the target has no range, InitializeSearch marks FAILURE, the search loop never
        /// starts, and RunSearch reports FAILURE again before the callback is called.
        /// </summary>
        public void Run()
        {
            try
            {
                InitializeSearch();
                RunSearch();
            }
            catch (Exception e)
            {
                Logger.Error("NavTask error: " +e);
                result.GeneratePath(null);
            }

            callback(result);
        }

        private float DistanceToGoal(GridPos from, GridPos goal)
        {
            // The heuristic is twice the distance, so a node 5 cells from the goal gets h = 10.
            return from.DistanceTo(goal) * 2;
        }

        /// <summary>
        /// Search state lives on the shared RangeNodes, so every node on every floor is reset
        /// before each search. This cost grows with the size of the graph.
        /// </summary>
        private void InitializeSearch()
        {
            var allfloors = manager.ranges.GetAllFloorsUnsafe();
            for (int i = 0, iMax = allfloors.Count; i < iMax; i++)
            {
                var floor = allfloors[i];
                var allranges = floor.GetRangesUnsafe(RangeType.Nav);
                for (int j = 0, jMax = allranges.Count; j < jMax; j++)
                {
                    var range = allranges[j];
                    var allnodes = range.nodes;
                    for (int k = 0, kMax = allnodes.Count; k < kMax; k++)
                    {
                        var node = allnodes[k];
                        node.ResetNav();
                    }
                }
            }

            targetrange = manager.ranges.FindRangeThatContains(RangeType.Nav, target);
            if (targetrange == null)
            {
                result.status = NavResult.Status.FAILURE;
                return;
            }
            // The seed link has no node and no connector; its g counts as 0 in AddToSearch.
            var open = MakeLink(source, source, null, null, null);
            AddToOpenSet(open);
        }

        private SearchLink MakeLink(GridPos source, GridPos target, RangeNode targetnode, RangeConnector conn, SearchLink previous)
        {
            SearchLink link = manager.linkpool.Allocate();
            link.Set(source, target, targetnode, conn, previous);
            return link;
        }

        /// <summary>
        /// The new link is placed on top and moved down past entries with smaller f. With [9, 5]
        /// and a new f of 7, one swap gives [9, 7, 5], so 5 is popped next. Links without a node
        /// stop the movement and stay where they land. This returns false once index OPENSET_CAP -
        /// 1 is in use.
        /// </summary>
        private bool AddToOpenSet(SearchLink link)
        {
            if (opensetidx >= OPENSET_CAP - 1)
            {
                return false;
            }
            openset[++opensetidx] = link;

            var node = link.targetnode;

            int i = opensetidx;
            for (; i > 0; i--)
            {
                var prev = openset[i - 1];
                var prevnode = prev.targetnode;
                if (node == null || prevnode == null || prevnode.nav.f >= node.nav.f) break;
                openset[i] = prev;
                openset[i-1] = link;
            }

            if (node != null) node.nav.status = RangeNode.Status.InOpenSet;
            return true;
        }

        /// <summary>
        /// The main search loop (A* / Dijkstra Algorithm)
        /// </summary>
        private void RunSearch()
        {
            // The loop ends when the open set is empty or a failure has been recorded.
            while (opensetidx >= 0 && result.status != NavResult.Status.FAILURE)
            {
                var openset = this.openset;
                var current = openset[opensetidx--];
                result.visited.Add(current);

                var currentrange = manager.ranges.FindRangeThatContains(RangeType.Nav, current.target);

                // Success is declared as soon as any link reaches the target's range, so the path
                // ends in that range, not at the exact target cell.
                if (currentrange == targetrange)
                {
                    result.GeneratePath(current);
                    return;
                }

                var currentnode = current.targetnode;
                // A node that is not in any range has no in-range expansion; a link without a node
                // also skips the connector expansion below.
                if (currentnode != null) currentnode.nav.status = RangeNode.Status.InClosedSet;


                // insert nodes in its current range first
                for (int i = 0, iMax = currentrange != null ? currentrange.nodes.Count : 0; i < iMax;  i++)
                {
                    var node = currentrange.nodes[i];
                    if (node == currentnode) continue;
                    AddToSearch(current, node, null);
                }

                // insert nodes connecting from its current node
                // we want connections to be higher cost than interior nodes
                if (currentnode != null)
                {
                    // Each connector leads to the node at its other end. Entries that return null
                    // because they do not touch this node are skipped.
                    for (int i = 0, iMax = currentnode.connectors.Count; i < iMax; i++)
                    {
                        var conn = currentnode.connectors[i];
                        var neighbor = conn.GetOtherEndpointOrNull(currentnode);
                        if (neighbor != null)
                        {
                            AddToSearch(current, neighbor, conn);
                        }
                    }
                }
            }
            result.GeneratePath(null);
        }

        /// <summary>
        /// Maintain the A*/Dijkstra open set.
        /// </summary>
        private void AddToSearch(SearchLink current, RangeNode neighbor, RangeConnector conn)
        {
            // A step's cost is its distance times the connector entity's vcost, plus 0.1 per unit
            // of |y| at the current cell. Example: at y = 3, a step of 4 with a vcost of 1.5 costs
            // 4 × 1.5 + 0.3 = 6.3, which is added to the current node's g.
            float multi = DEFAULT_COST_MULTI;
            if (conn != null)
            {
                var pathingent = SearchLink.GetPathingEntityOrNull(conn);
                if (pathingent != null)
                {
                    multi = pathingent.config.path.vcost;
                    // When path filtering is on, the searching agent is looked up by agentid, and
                    // the step is dropped if the connector's entity refuses it.
                    if (pathingent.config.path.usePathFiltering)
                    {
                        var agent = Game.ctx.entityman.Find(agentid);
                        bool pass = pathingent.components.path.CanUseThisPath(agent);
                        if (!pass) return;
                    }
                }
            }

            float dist = current.target.DistanceTo(neighbor.pos);
            float layerPenalty = Math.Abs(current.target.y) * 0.1f;
            float mytempg = dist * multi + layerPenalty;
            float currentg = current.targetnode == null ? 0 : current.targetnode.nav.g;
            float g = currentg + mytempg;

            var allnavs = neighbor.nav;
            // Nodes start with g at infinity, so the first route to a node always passes this
            // check; later routes must be strictly cheaper.
            if (g >= allnavs.g) return;

            if (g >= MAXPATHCOST) return;

            if (allnavs.status != RangeNode.Status.InOpenSet || g < allnavs.g)
            {
                neighbor.SetNavFGHValues(g, DistanceToGoal(neighbor.pos, target));
                neighbor.nav.previous = current.targetnode;

                // A node already in the open set only has its values and previous node updated in
                // place; a new link is made only for a node that is not yet in it.
                if (allnavs.status != RangeNode.Status.InOpenSet)
                {
                    var neighborwithprev = MakeLink(current.target, neighbor.pos, neighbor, conn, current);
                    var added = AddToOpenSet(neighborwithprev);
                    if (!added)
                    {
                        // When the open set is full, the link is freed and the node is left out of
                        // the open set.
                        Logger.Error("Ran out of open set space");
                        manager.linkpool.Free(neighborwithprev);
                    }
                }
            }
        }
    } /* class NavTask */
} /* namespace Board */
