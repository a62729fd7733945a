/*
 * Records from the default audio source into a temporary MPEG-4/AAC file for a fixed time and
 * returns the file's bytes; the recorder is released and the file deleted whether recording
 * finishes, fails or is cancelled.
 */
using Android.Content;
using Android.Media;
using ZalteLin.Logic.AlarmRecording;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace ZalteLin.Droid
{
  public class LocalAudioRecording : ILocalAudioRecording
  {
    public async Task<byte[]> Record(
      TimeSpan timeSpan,
      CancellationToken cancellationToken)
    {
      var tmpFile = System.IO.Path.GetTempFileName();
      var recorder = new MediaRecorder();

      try
      {
        recorder.SetAudioSource(AudioSource.Default);
        recorder.SetOutputFormat(OutputFormat.Mpeg4);
        recorder.SetAudioEncoder(AudioEncoder.Aac);
        recorder.SetOutputFile(tmpFile);
        recorder.Prepare();
        recorder.Start();
        // Cancellation throws here, skipping Stop and the read, and the finally block still cleans
        // up.
        await Task.Delay(timeSpan, cancellationToken);
        recorder.Stop();
        return File.ReadAllBytes(tmpFile);
      }
      finally
      {
        recorder.Release();
        File.Delete(tmpFile);
      }
    }
  }
}
