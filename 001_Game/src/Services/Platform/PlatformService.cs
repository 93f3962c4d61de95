/*
 * Creates the platform connector on Initialize and releases it on Release, together with the
 * screenshot sharing. Installed packs are found by asking the connector about every PackID value
 * except 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Services.Settings;
using MideTra.Services;

namespace Game.Services.Platform
{
	public class PlatformService : IService
	{
		public PlatformService()
		{
		}

		public ScreenshotSharing screenshot {
			get;
			private set;
		}

		public PlatformConnector handler {
			get;
			private set;
		}

		public void Initialize()
		{
			handler = MakeHandler();
			handler.Initialize();
			
			screenshot = new ScreenshotSharing();
		}

		public void Release()
		{
			screenshot = null;

			handler.Release();
			handler = null;
		}

		private PlatformConnector MakeHandler()
		{
			PlatformConnector result = new NoOpPlatform();
			result = new PlatformSteam();
			return result;
		}

		public IEnumerable<PackID> FindAllInstalledPacks()
		{
			PackID[] all = (PackID[]) Enum.GetValues(typeof(PackID));
			// Where is deferred, so the handler is queried when the result is enumerated, not when
			// this method returns.
			return all.Where(id => id != 0 && handler.IsPackInstalled(id));
		}
	}
}
