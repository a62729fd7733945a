/*
 * Drives voice sessions through one engine, created on first use and held statically, so every
 * LocalVoip shares it. Start sets the audio route, unmutes and joins the channel named by the
 * handle. Stop leaves and mutes. Hold only toggles local audio and stays in the channel. Non-zero
 * result codes are logged, never thrown.
 */
using System;
using ZalteLin.State;

namespace ZalteLin.Droid
{
	public class LocalVoip : ILocalVoip
	{
		private static ILocalAgoraRtcEngine _instance;
		public ILocalAgoraRtcEngine CreateInstance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new LocalAgoraRtcEngine();
				}

				return _instance;
			}
		}

		public event EventHandler<CallInfoEventArgs> CallInfoChanged;

		public void StartAgoraSession(string handle, bool useSpeaker)
		{
			var instance = CreateInstance;

			instance.SetDefaultAudioRouteToSpeakerphone(useSpeaker);

			var enableResult = instance.EnableLocalAudio(true);
			if (enableResult != 0)
			{
				Common.Logger.D("AGORA", $"EnableLocalAudio(true) failed. Return code: {enableResult}");
			}

			var joinResult = instance.JoinChannel(handle);
			if (joinResult != 0)
			{
				Common.Logger.D("AGORA", $"JoinChannel() failed. Return code: {joinResult}");
			}
		}

		public void StopAgoraSession(string handle)
		{
			var instance = CreateInstance;

			// Leaves before disabling audio; both steps run even if the first fails.
			var leaveResult = instance.LeaveChannel();
			if (leaveResult != 0)
			{
				Common.Logger.D("AGORA", $"LeaveChannel() failed, error code: {leaveResult}");
			}

			var enableResult = instance.EnableLocalAudio(false);
			if (enableResult != 0)
			{
				Common.Logger.D("AGORA", $"EnableLocalAudio(false) failed, error code: {enableResult}");
			}
		}

		public void SetHoldAgoraSession(string handle, bool hold)
		{
			// Hold true disables the microphone, and false re-enables it.
			var enableResult = CreateInstance.EnableLocalAudio(!hold);
			if (enableResult != 0)
			{
				Common.Logger.D("AGORA", $"EnableLocalAudio({!hold}) failed, error code: {enableResult}");
			}
		}
	}
}
