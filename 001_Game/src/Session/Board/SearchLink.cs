/*
 * One pooled step of a search: the cell it starts from, the cell it reaches, the node at that
 * cell, the connector crossed and the link before it. The chain of previous links is the path
 * NavResult rebuilds. Reset marks a link with INVALID_POS, which IsReset checks so freed links are
 * not freed again. GetSpeed returns the connector entity's vspeed when that entity exists and has
 * a path component, and DEFAULT_SPEED (1.0) otherwise.
 */
using System.Diagnostics;
using UnityEngine;

namespace Game.Session.Board
{
    [DebuggerDisplay("SearchLink: {ToString()}")]
    public class SearchLink : MideTra.Utils.IObjectPoolElement
    {
        public static float DefaultSpeed { get { return NavTask.DEFAULT_SPEED; } }

        public GridPos source;
        public GridPos target;
        public RangeNode targetnode;
        public RangeConnector conn;
        public SearchLink previous;

        public bool IsReset { get { return source.Equals(NavTask.INVALID_POS); } }


        public void Set(GridPos source, GridPos target, RangeNode targetnode, RangeConnector conn, SearchLink previous)
        {
            this.source = source;
            this.target = target;
            this.targetnode = targetnode;
            this.conn = conn;
            this.previous = previous;
        }

        public void Reset()
        {
            source = NavTask.INVALID_POS;
            target = NavTask.INVALID_POS;
            targetnode = null;
            conn = null;
            previous = null;
        }

        public float GetSpeed()
        {
            if (conn != null)
            {
                var entity = GetPathingEntityOrNull(conn);
                if (entity != null && entity.components.path != null)
                {
                    return entity.config.path.vspeed;
                }
            }
            return DefaultSpeed;
        }

        /// <summary>
        /// The connector's entity is looked up by its eid; a missing entity gives null.
        /// </summary>
        public static global::Game.Session.Entities.Entity GetPathingEntityOrNull(RangeConnector conn)
        {
            return Game.ctx.entityman.Find(conn.eid);
        }

        /// <summary>
        /// True only when the link reaches a node whose search status is InOpenSet.
        /// </summary>
        public bool InOpenSet
        {
            get { return targetnode != null && targetnode.nav.status == RangeNode.Status.InOpenSet; }
        }

        public override string ToString()
        {
            return "[" + source + "=>" + target +"]";
        }

    } /* class SearchLink */
} /* namespace Board */
