/*
 * Wraps an Agora RtcEngine for voice calls. The constructor creates it with the Android context
 * and app key, in communication profile with web SDK interop, and registers this object for
 * callbacks. Those callbacks become .NET events for user joined, user offline and connection
 * state. Methods return Agora's integer result codes unchanged.
 */
using DT.Xamarin.Agora;
using ZalteLin.Common;
using ZalteLin.State;
using ZalteLin.State.Voip;

namespace ZalteLin.Droid
{
	public class LocalAgoraRtcEngine : IRtcEngineEventHandler, ILocalAgoraRtcEngine
	{
		private readonly RtcEngine rtcEngine;

		public LocalAgoraRtcEngine()
		{
			var ctx = DI.Get<Android.Content.Context>();

			rtcEngine = RtcEngine.Create(ctx, FenveRaConsts.AGORA_API_KEY, this);
			rtcEngine.SetChannelProfile(Constants.CHANNEL_PROFILE_COMMUNICATION);
			rtcEngine.EnableWebSdkInteroperability(true);
			rtcEngine.AddHandler(this);
		}

		public event System.EventHandler UserJoined;

		public event System.EventHandler UserOffline;

		public event System.EventHandler<VoipConnectionState> StatusChanged;

		public int JoinChannel(string channel)
		{
			// Null token and info with uid 0, which lets the SDK pick the user id.
			return rtcEngine.JoinChannel(null, channel, null, 0);
		}

		public int LeaveChannel()
		{
			return rtcEngine.LeaveChannel();
		}

		public int EnableLocalAudio(bool enabled)
		{
			return rtcEngine.EnableLocalAudio(enabled);
		}

		/// <summary>
		/// The callback arguments are not passed on; handlers get empty EventArgs.
		/// </summary>
		public override void OnUserJoined(int p0, int p1)
		{
			UserJoined?.Invoke(this, new System.EventArgs());
		}

		public override void OnUserOffline(int p0, int p1)
		{
			UserOffline?.Invoke(this, new System.EventArgs());
		}

		public int SetDefaultAudioRouteToSpeakerphone(bool defaultToSpeaker)
		{
			return rtcEngine.SetEnableSpeakerphone(defaultToSpeaker);
		}

		public override void OnJoinChannelSuccess(string p0, int p1, int p2)
		{
			Logger.D("AGORA", "Channel joined");
		}

		public override void OnConnectionStateChanged(int p0, int p1)
		{
			// Maps p0, the new connection state, to VoipConnectionState; any other value raises
			// nothing, and p1 is ignored.
			if (p0 == IRtcEngineEventHandlerConstantsConnectionState.ConnectionStateDisconnected)
			{
				StatusChanged?.Invoke(this, VoipConnectionState.Disconnected);
			}
			else if (p0 == IRtcEngineEventHandlerConstantsConnectionState.ConnectionStateConnecting)
			{
				StatusChanged?.Invoke(this, VoipConnectionState.Connecting);
			}
			else if (p0 == IRtcEngineEventHandlerConstantsConnectionState.ConnectionStateConnected)
			{
				StatusChanged?.Invoke(this, VoipConnectionState.Connected);
			}
			else if (p0 == IRtcEngineEventHandlerConstantsConnectionState.ConnectionStateReconnecting)
			{
				StatusChanged?.Invoke(this, VoipConnectionState.Reconnecting);
			}
			else if (p0 == IRtcEngineEventHandlerConstantsConnectionState.ConnectionStateFailed)
			{
				StatusChanged?.Invoke(this, VoipConnectionState.Failed);
			}
		}
	}
}
