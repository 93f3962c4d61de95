/*
 * Connects to the scene's music player and UI effects mixer, found by object name during
 * Initialize, and forwards volume and sound requests to them. Each Update records the camera's
 * orthographic size; when it changes, or the session clock reports a minute change, every music
 * track volume is recomputed from the saved music level, a zoom curve and a per-track filter of
 * hour of day and camera height. Without a music player, Update does nothing.
 */
using Game.Services.Settings;
using Game.Session.Board;
using Assets.Code.Music;
using Game.Util;
using MideTra.Services;
using Game.Services.Filesystem;
using Game.Session.Entities;

namespace Game.Services
{
	public class AudioService : IService, IUpdateService
	{
		MusicPlayer _player;
		UIEffectsMixer _uisfx;

		/// <summary>
		/// Track indices used both for the settings' track filters and for the player's volume
		/// calls.
		/// </summary>
		private readonly int[] TRACKS = new int[] { 1, 2, 3, 4, 5, 6, 7, 8 };

		private float _lastOrtho;
		private float _currentOrtho;
		private bool _cameraOrthoChanged;

		public bool initialized { get; private set; }

		public AudioService()
		{
		}

		public void Initialize()
		{
			{
				UnityEngine.GameObject obj = UnityEngine.GameObject.Find("MusicPlayer");
				_player = (obj != null) ? obj.GetComponent<MusicPlayer>() : null;

				if (_player != null) {
					GamePreferences prefs = Game.serv.saveload.player.prefs.game;
					if (prefs != null) {
						_player.SetMusicVolume(prefs.music);
						_player.SetSFXVolume(prefs.sfx);
					}

					// Starting the tracks is deferred one frame after the volumes are applied.
					TimerUtil.RunNextFrame(() => { _player.StartAllTracks(); });
				} else {
					Logger.Error("Failed to find the music player singleton");
				}
			}
			{
				UnityEngine.GameObject obj = UnityEngine.GameObject.Find("UI FX All");
				_uisfx = (obj != null) ? obj.GetComponent<UIEffectsMixer>() : null;

				if (_uisfx == null) {
					Logger.Error("Failed to find the UI SFX singleton");
				}
			}

			initialized = true;
		}

		public void Release()
		{
			initialized = false;
			_uisfx = null;
			_player = null;
		}

		public void Update()
		{
			if (_player == null) {
				return;
			}

			_lastOrtho = _currentOrtho;
			_currentOrtho = Game.serv.camera.main.orthographicSize;
			_cameraOrthoChanged = _lastOrtho != _currentOrtho;


			// No session context means no clock, so volumes stay as they are.
			if (Game.ctx != null) {
				// Only update on camera zoom or minute change
				if (_cameraOrthoChanged || Game.ctx.clock.DidMinuteChangeOnLastFrame(0f)) {
					AdjustMusicVolume();
				}
			}
		}

		public float GetMusicVolume()
		{
			return _player.GetMusicVolume();
		}

		public void SetMusicVolume(float volume)
		{
			_player.SetMusicVolume(volume);
		}

		public float GetSFXVolume()
		{
			return _player.GetSFXVolume();
		}

		public void SetSFXVolume(float volume)
		{
			_player.SetSFXVolume(volume);
		}

		void AdjustMusicVolume()
		{
			float mastvol = Game.serv.saveload.player.prefs.game.music;
			AudioSettings settings = Game.serv.globals.settings.audio;

			float ortho = Game.serv.camera.main.orthographicSize;
			float volscale = settings.musiczoomvolume.Eval(ortho);

			float hourcur = Game.ctx.clock.currentHourOfDayF;
			// Camera height expressed in grid cells: the y position divided by the cell height.
			float doycur = Game.serv.camera.main.transform.position.y / Session.Board.Grid.CELLSIZE.y;

			foreach (int i in TRACKS) {
				TrackFilter filter = settings.musictracks[i];

				float trackmin = filter.GetTrackVolume(hourcur, doycur);
				// Product of three factors: a filter level of 0.8, music preference 0.5 and zoom
				// scale 0.5 give 0.2.
				float trackvol = trackmin * mastvol * volscale;

				_player.SetVolume(i, trackvol);
			}
		}

		public void PlayUISFX(UIEffectType fx)
		{
			if (fx == UIEffectType.None || _uisfx == null)
				return;

			_uisfx.PlayUIFX(fx);
		}

		public void PlayCharacterSFX(Entity e, bool happy)
		{
			if (_uisfx == null)
				return;

			_uisfx.PlayCharacterFX(e, happy);
		}
	}
}
