using System.Reactive.Subjects;

namespace ZalteLin.State
{
    public enum EBackgroundState
    {
        Background,
        Foreground,
        Closed
    }

    /// <summary>
    /// The app's visibility as its activity reports it; a new subscriber first gets the latest state.
    /// </summary>
    public class BackgroundState
    {
        public static BehaviorSubject<EBackgroundState> currentState = new BehaviorSubject<EBackgroundState>(EBackgroundState.Closed);
    }
}
