/*
 * Music mixing data: each track filter turns the station hour and the camera's floor view into a
 * volume, alongside a musiczoomvolume mapper.
 */
using System.Collections.Generic;
using MideTra.Math;

namespace Game.Services.Settings
{
	public class TrackFilter
	{
		// FloatMapper describing how the track's mix volume should change with station time of day
		public FloatMapper hourofday;
		
		// FloatMapper describing how the track's mix volume should change based on camera height off the ground
		public FloatMapper floorview;
		
		// Mix volume to bring this track up to based on the current game state
		public float GetTrackVolume(float hourofday, float floorview) {
			float hourmix = this.hourofday.Eval(hourofday);
			float floormix = this.floorview.Eval(floorview);
			
			// The two factors multiply, so either one being zero mutes the track; 0.5 from the
			// hour and 0.8 from the floor give 0.4.
			return hourmix * floormix;
		}
	}
	
	public class AudioSettings {
		public FloatMapper musiczoomvolume;
		public List<TrackFilter> musictracks;
	}
}
