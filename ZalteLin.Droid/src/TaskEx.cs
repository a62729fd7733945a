using System.Threading.Tasks;

namespace ZalteLin.Droid
{
	/// <summary>
	/// Awaits a Play-services task: its result, or its exception.
	/// </summary>
	public static class TaskEx
	{
		public static Task<Java.Lang.Object> ToAwaitableTask(this Android.Gms.Tasks.Task task)
		{
			return task.IsSuccessful ? Task.FromResult(task.Result) : Task.FromException<Java.Lang.Object>(task.Exception);
		}
	}
}
