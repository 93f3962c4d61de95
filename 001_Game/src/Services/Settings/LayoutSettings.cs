/*
 * Layout data for each named building: animation lists for each state, and anchor points for
 * workstations, services, visitors, residents and patrons. Every anchor holds an offset and a
 * spread, and turns them into a world position through LayoutDefinition.MakeWorldPos, which may
 * shift x at random but always keeps y exact. Residents and patrons share one anchor type that
 * adds animm and animf names and three flags.
 */
using System.Collections.Generic;
using Game.Entities.Config;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using MideTra.Math;

namespace Game.Services.Settings
{
	public struct AnchorWorkstationDef {
		public float dx;
		public float dy;
		public float plusorminus;
		public PeepAnim anim;
		
		public WorldPos GetPos(IRandom rng=null) { return LayoutDefinition.MakeWorldPos(dx, dy, plusorminus, rng); }
	}
	
	public struct AnchorServiceDef {
		public float dx;
		public float dy;
		public float plusorminus;
		public PeepAnim anim;
		public SupportTaskType tasktype;
		
		public WorldPos GetPos(IRandom rng=null) { return LayoutDefinition.MakeWorldPos(dx, dy, plusorminus, rng); }
	}
	
	public struct AnchorVisitorDef {
		public float dx;
		public float dy;
		public float plusorminus;

		public WorldPos GetPos(IRandom rng=null) { return LayoutDefinition.MakeWorldPos(dx, dy, plusorminus, rng); }
	}

	public struct AnchorReservedDef {
		public float dx;
		public float dy;
		public float plusorminus;
		
		public string animm;
		public string animf;
		public bool   adultonly;
		public bool   childonly;
		public bool   sleep;
		
		public WorldPos GetPos(IRandom rng=null) { return LayoutDefinition.MakeWorldPos(dx, dy, plusorminus, rng); }
	}

	public class LayoutDefinition
	{
		public List<AnimationEntry>   construction;
		public List<AnimationEntry>   open;
		public List<AnimationEntry>   closed;
		public List<AnimationEntry>   broken;
		public List<AnimationEntry>   movein;
		
		public List<AnchorWorkstationDef>    workstations;
		public List<AnchorServiceDef>        serviceanchors;
		public List<AnchorVisitorDef>        visitoranchors;
		public List<AnchorReservedDef>        residentanchors;
		public List<AnchorReservedDef>        patronanchors;
		
		internal static WorldPos MakeWorldPos(float x, float y, float plusorminus, IRandom rng) {
			// Jitter applies only when the spread is nonzero and a generator is given; otherwise
			// the offset is used as is. For dx 10 and plusorminus 2, the generator is asked for a
			// value between -2 and 2, so x lands near 8 to 12.
			float dx = plusorminus!=0 && rng!=null ? rng.Generate( -plusorminus, plusorminus ) : 0f;
			return new WorldPos(x + dx, y);
		}
	}
	
	public class LayoutSettings {
		public Dictionary<string, LayoutDefinition> layouts = new Dictionary<string, LayoutDefinition>();
	}
}
