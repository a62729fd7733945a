/*
 * Plays a bundled raw sound resource while managing audio focus and the music stream volume around
 * playback. PlaySound pairs a MediaPlayerManager with an AudioVolumeManager that reuses the
 * player's audio attributes for its focus request. It lowers the player gain when focus is not
 * granted or a headset is connected, and temporarily raises the stream volume for loud sounds or
 * when the stream sits at its lowest steps. Afterwards the saved volume is restored, and disposal
 * releases the player and abandons focus.
 */
using Android.Content;
using Android.Media;
using Android.Runtime;
using ZalteLin.Common;
using System;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Logger = ZalteLin.Common.Logger;

namespace ZalteLin.Droid
{
    public class LocalSound : ZalteLin.Common.SoundPlayer.ILocalSound
    {
        private const float MediaPlayerRequestVolume = 1.0f;
        /// <summary>
        /// Player gain used when focus is refused, lost or ducked, or when a headset is connected.
        /// </summary>
        private const float MediaPlayerReducedVolume = 0.2f;
        /// <summary>
        /// Stream fraction applied at the lowest steps; the setter scales and truncates it, so with
        /// 15 steps it becomes level 4.
        /// </summary>
        private const float MediaStreamMinimumVolume = 0.3f;

        private readonly Context context;

        public LocalSound(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Exceptions from setup and playback, cancellation included, are logged and swallowed, so
        /// they never reach the caller.
        /// </summary>
        public async Task PlaySound(string sound, CancellationToken ctIn, bool loud)
        {
            Logger.D("LOCALSOUND", "PlaySound start: " + sound);

            using (var mpm = new MediaPlayerManager(context))
            using (AudioVolumeManager avm = new AudioVolumeManager(context))
            {
                // Set only when this call changes the stream volume; finally restores it in that
                // case alone, so a failure before any change leaves the user's volume as it was.
                double? mediaStreamVolumeStart = null;

                try
                {
                    mpm.Init();
                    avm.Init(mpm.mPlaybackAttributes);

                    // Focus changes during playback adjust only the player gain: a full Gain
                    // restores 1.0, and any other change, such as a loss or a duck, drops it to
                    // 0.2.
                    avm.audioFocusChange = focus =>
                    {
                        mpm.MediaPlayerVolume = ((focus == AudioFocus.Gain) ? MediaPlayerRequestVolume : MediaPlayerReducedVolume);
                    };

                    // reduce volume if focus was not granted
                    if (avm.IsExternalAudioDeviceConnected || avm.RequestAudioFocus() != AudioFocusRequest.Granted)
                    {
                        // The headset test runs first, so while a headset is connected focus is
                        // never requested; in both cases playback starts at 0.2 gain.
                        mpm.MediaPlayerVolume = MediaPlayerReducedVolume;
                        Logger.D("LOCALSOUND", "Reduce volume (external audio device or focus not granted)");
                    }

                    // With a headset this branch is skipped even for loud sounds, and only the
                    // lowest-step check below applies.
                    if (loud && !avm.IsExternalAudioDeviceConnected)
                    {
                        mediaStreamVolumeStart = avm.MediaStreamVolume;
                        avm.MediaStreamVolume = avm.MediaStreamMaximumVolume;
                        Logger.D("LOCALSOUND", "Loud volume");
                    }
                    // check if stream volume is at current minimum and adjust
                    else if (!avm.IsStreamVolumeAboveMinimum)
                    {
                        // Example with 15 steps: level 1 reads as 0.067, which is not above the
                        // 1/15 minimum, so the stream is raised to 0.3, which becomes level 4.
                        mediaStreamVolumeStart = avm.MediaStreamVolume;
                        avm.MediaStreamVolume = MediaStreamMinimumVolume;
                        Logger.D("LOCALSOUND", "Minimum volume");
                    }

                    await mpm.StartPlaying(sound, ctIn);
                }
                catch(Exception ex)
                {
                    Logger.D("LOCALSOUND", $"Exception: {ex}");
                }
                finally
                {
                    // Stops the player if it is still running, as after the 30-second limit or
                    // cancellation; the using blocks then dispose both managers.
                    mpm.StopPlaying();
                    if (mediaStreamVolumeStart is double d)
                    {
                        avm.MediaStreamVolume = d;
                        Logger.D("LOCALSOUND", "Restored volume");
                    }
                }
            }

            Logger.D("LOCALSOUND", "PlaySound finished");
        }



        /// <summary>
        /// Loads the bytes as a base64 data URI, waits for Completion or cancellation, and releases
        /// the player at the end; any exception, cancellation included, is logged and not rethrown.
        /// </summary>
        [Obsolete]
        public async Task PlayFile(byte[] audioFile, CancellationToken cancellationToken)
        {
            var player = new MediaPlayer();
            try
            {
                var src = "data:audio;base64," + Convert.ToBase64String(audioFile);

                Logger.D("Exception", src);

                await player.SetDataSourceAsync(src);

                var tcs = new TaskCompletionSource<Unit>();
                var cancellationRegistration = cancellationToken.Register(() => tcs.TrySetException(new OperationCanceledException()));
                player.Completion += (sender, e) => tcs.TrySetResult(Unit.Default);

                player.Prepare();
                player.Start();

                try
                {
                    await tcs.Task;
                }
                finally
                {
                    cancellationRegistration.Dispose();
                    player.Stop();
                }
            }
            catch(Exception ex)
            {
                Logger.E("SOUNDPLAYER", "Exception in PLayFile()", ex);
            }
            finally
            {
                player.Release();
            }
        }

        /// <summary>
        /// Owns one MediaPlayer for one playback, used in the order construct, Init, StartPlaying,
        /// StopPlaying, Dispose. Deriving from Java.Lang.Object lets it register itself as the
        /// player's completion and error listener, and those callbacks complete tcs.
        /// </summary>
        public class MediaPlayerManager :
          Java.Lang.Object,
          MediaPlayer.IOnCompletionListener,
          MediaPlayer.IOnErrorListener
        {      
            private bool   disposedValue;
            private Context context;

            private MediaPlayer mMediaPlayer;
            public AudioAttributes mPlaybackAttributes { get; private set; }

            TaskCompletionSource<Unit> tcs;

            public const float VolumeMax = 1.0f;

            private float MediaPlayerCurrentVolume = MediaPlayerRequestVolume;

            public MediaPlayerManager(Context context)
              : base()
            {
                this.context = context;
                mMediaPlayer = new MediaPlayer();
            }
      
            public MediaPlayerManager(System.IntPtr intPtr, Android.Runtime.JniHandleOwnership jniHandleOwnership) { }
      
            /// <summary>
            /// Must run before StartPlaying because it applies the attributes, the current gain and
            /// the listeners; AudioVolumeManager reuses the exposed attributes.
            /// </summary>
            public void Init()
            {
                Logger.D("MEDIAPLAYERMANAGER", "Init");
                
                mPlaybackAttributes = new AudioAttributes.Builder()
                    .SetUsage(AudioUsageKind.Media)
                    .SetContentType(AudioContentType.Music)
                    .Build();            

                mMediaPlayer.SetAudioAttributes(mPlaybackAttributes);
                mMediaPlayer.SetVolume(MediaPlayerCurrentVolume, MediaPlayerCurrentVolume);

                mMediaPlayer.SetOnCompletionListener(this);
                mMediaPlayer.SetOnErrorListener(this);
            }

            public async Task StartPlaying(string sound, CancellationToken ct) {
                tcs = new TaskCompletionSource<Unit>();
        
                StartPlaying(sound);

                // The second await surfaces the outcome of whichever task finished first:
                // completion returns, an error throws MediaPlayerException, and cancellation
                // throws from Delay. After 30 seconds the delay wins and the method returns,
                // leaving StopPlaying to end the sound.
                await await Task.WhenAny(
                    tcs.Task, 
                    Task.Delay(TimeSpan.FromSeconds(30), ct)
                );
            }

            private void StartPlaying(string sound)
            {
                Logger.D("MEDIAPLAYERMANAGER", "Start");

                // GetIdentifier returns 0 for an unknown name, so OpenRawResourceFd then throws
                // and nothing is played.
                var resourceId = context.Resources.GetIdentifier(sound, "raw", context.PackageName);
                var afd = context.Resources.OpenRawResourceFd(resourceId);
                mMediaPlayer.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
                afd.Close();
                mMediaPlayer.Prepare();
                
                mMediaPlayer.Start();
            }

            public void StopPlaying()
            {
                if (mMediaPlayer.IsPlaying)
                {
                    mMediaPlayer.Stop();
                    Logger.D("MEDIAPLAYERMANAGER", "Stop");
                }
            }

            public float MediaPlayerVolume
            {
                get
                {
                    return MediaPlayerCurrentVolume;
                }
                set
                {
                    MediaPlayerCurrentVolume = value;
                    mMediaPlayer.SetVolume(value, value);
                }
            }

            public void OnCompletion(MediaPlayer mp)
            {
                tcs.TrySetResult(Unit.Default);
                Logger.D("MEDIAPLAYERMANAGER", "Complete");
            }

            /// <summary>
            /// Returning true marks the error as handled, so the player does not also call
            /// OnCompletion.
            /// </summary>
            public bool OnError(MediaPlayer mp, [GeneratedEnum] MediaError what, int extra)
            {
                Logger.D("MEDIAPLAYERMANAGER", $"Error: {what}");
                tcs.TrySetException(new MediaPlayerException { Error = what });
                return true;
            }

            protected override void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        // dispose managed state (managed objects)
                        mMediaPlayer.Reset();
                        mMediaPlayer.Release();
                        mPlaybackAttributes?.Dispose();
                        mMediaPlayer.Dispose();
                    }

                    disposedValue = true;
                }

                base.Dispose(disposing);
            }

            private class MediaPlayerException : Exception
            {
                public MediaError Error { get; set; }

                public override string Message => $"MediaError: {Error}";
            }
        }

        /// <summary>
        /// Manages audio focus and the music stream volume as a 0 to 1 fraction of the stream's
        /// steps. Init must follow construction so that a focus request exists on Android O and
        /// later.
        /// </summary>
        public class AudioVolumeManager : Java.Lang.Object,
            AudioManager.IOnAudioFocusChangeListener
        {
            private bool disposedValue;
            private AudioManager mAudioManager;
            private AudioFocusRequestClass mFocusRequest;

            private const global::Android.Media.Stream VolumeStream = global::Android.Media.Stream.Music;

            public Action<AudioFocus> audioFocusChange { get; set; }

            /// <summary>
            /// Output types that count as an external audio device; other outputs, Bluetooth
            /// included, do not.
            /// </summary>
            static AudioDeviceType[] audioDeviceTypes = new AudioDeviceType[]
            {
                AudioDeviceType.WiredHeadset,
                AudioDeviceType.WiredHeadphones,
                AudioDeviceType.UsbHeadset
            };

            public AudioVolumeManager(Context context)
                : base()
            {
                mAudioManager = (AudioManager)context.GetSystemService(Context.AudioService);
            }

            public AudioVolumeManager(System.IntPtr intPtr, Android.Runtime.JniHandleOwnership jniHandleOwnership) { }

            public void Init(AudioAttributes mPlaybackAttributes)
            {
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
                {
                    // Delayed gain is accepted, so the request can return Delayed, which PlaySound
                    // treats like a refusal; with WillPauseWhenDucked, ducking arrives through
                    // OnAudioFocusChange instead of the system lowering the volume.
                    mFocusRequest = new AudioFocusRequestClass.Builder(AudioFocus.GainTransient)
                        .SetAudioAttributes(mPlaybackAttributes)
                        .SetAcceptsDelayedFocusGain(true)
                        .SetWillPauseWhenDucked(true)
                        .SetOnAudioFocusChangeListener(this)
                        .Build();
                }

                Logger.D("AUDIOVOLUMEMANAGER", "Init");
            }

            /// <summary>
            /// Before O it asks for focus on the alarm stream; from O on it returns Granted without
            /// asking when Init built no request.
            /// </summary>
            public AudioFocusRequest RequestAudioFocus()
            {
                if (global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.O)
                {
                    return mAudioManager.RequestAudioFocus(this, global::Android.Media.Stream.Alarm, AudioFocus.GainTransient);
                }

                if (mFocusRequest == null)
                {
                    return AudioFocusRequest.Granted;
                }

                return mAudioManager.RequestAudioFocus(mFocusRequest);
            }

            public void OnAudioFocusChange([GeneratedEnum] AudioFocus focusChange)
            {
                Logger.D("AUDIOVOLUMEMANAGER", $"OnAudioFocusChange: {focusChange}");

                audioFocusChange?.Invoke(focusChange);
            }

            /// <summary>
            /// 1.0 max
            /// 0.0 min
            /// level 0 points to a not fully muted level since min is possible for each media stream
            /// </summary>
            double MediaStreamMinimumVolume => 1.0d / mAudioManager.GetStreamMaxVolume((global::Android.Media.Stream)VolumeStream);
            public double MediaStreamMaximumVolume => 1.0d;
            public double MediaStreamVolume
            {
                get
                {
                    var streamLevel = mAudioManager.GetStreamVolume((global::Android.Media.Stream)VolumeStream);
                    var streamLevelMax = mAudioManager.GetStreamMaxVolume((global::Android.Media.Stream)VolumeStream);
                    return streamLevel / (double)streamLevelMax;
                }
                set
                {
                    // Truncates value times the step count to a whole step, so 0.5 on 15 steps
                    // stores level 7, which reads back as 0.467; the PlaySound flag plays a
                    // feedback sound on each change.
                    mAudioManager.SetStreamVolume((global::Android.Media.Stream)VolumeStream, (int)(value * mAudioManager.GetStreamMaxVolume((global::Android.Media.Stream)VolumeStream)), VolumeNotificationFlags.PlaySound);
                }
            }

            /// <summary>
            /// Compares level/max with 1/max, so only level 2 and above count as above the minimum.
            /// </summary>
            public bool IsStreamVolumeAboveMinimum
            {
                get
                {
                    return MediaStreamVolume > MediaStreamMinimumVolume;
                }
            }

            public bool IsExternalAudioDeviceConnected
            {
                get
                {
                    return mAudioManager
                      .GetDevices(GetDevicesTargets.Outputs)
                      .Where(device => audioDeviceTypes.Contains(device.Type))
                      .Count()
                    > 0;
                }
            }

            /// <summary>
            /// Abandons focus the way it was requested: by listener before O and by request object
            /// from O on.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        if (global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.O)
                        {
                            mAudioManager.AbandonAudioFocus(this);
                        }
                        else
                        {
#pragma warning disable CA1416
                            mAudioManager.AbandonAudioFocusRequest(mFocusRequest);
#pragma warning restore CA1416
                        }

                        mFocusRequest?.Dispose();
                    }

                    disposedValue = true;
                }

                base.Dispose(disposing);
            }
        }
    }
}
