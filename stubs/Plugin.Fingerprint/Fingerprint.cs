// Stands in for Plugin.Fingerprint: the device's biometrics. The device (or a test) sets what the
// sensor is, whether it may be used and how the next authentication ends.
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
	public enum AuthenticationType
	{
		None,
		Fingerprint,
		Face
	}

	public enum FingerprintAvailability
	{
		Available,
		NoSensor,
		NoFingerprint,
		Denied
	}

	public enum FingerprintAuthenticationResultStatus
	{
		Succeeded,
		Failed,
		Canceled,
		TooManyAttempts,
		NotAvailable
	}

	public class FingerprintAuthenticationResult
	{
		public FingerprintAuthenticationResultStatus Status { get; set; }

		public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
	}

	public class AuthenticationHelpTexts
	{
		public string MovedTooFast { get; set; }
	}

	public class AuthenticationRequestConfiguration
	{
		public AuthenticationRequestConfiguration(string title, string reason)
		{
			Title = title;
			Reason = reason;
		}

		public string Title { get; }

		public string Reason { get; }

		public string CancelTitle { get; set; }

		public string FallbackTitle { get; set; }

		public bool AllowAlternativeAuthentication { get; set; }

		public bool ConfirmationRequired { get; set; }

		public AuthenticationHelpTexts HelpTexts { get; } = new AuthenticationHelpTexts();
	}
}

namespace Plugin.Fingerprint
{
	public class DeviceBiometrics
	{
		public AuthenticationType Sensor { get; set; } = AuthenticationType.None;

		public FingerprintAvailability Availability { get; set; } = FingerprintAvailability.NoSensor;

		/// <summary>How the next authentication ends, when the sensor is available.</summary>
		public FingerprintAuthenticationResultStatus Answer { get; set; } = FingerprintAuthenticationResultStatus.Canceled;

		public AuthenticationRequestConfiguration LastRequest { get; private set; }

		public Task<AuthenticationType> GetAuthenticationTypeAsync()
		{
			return Task.FromResult(Sensor);
		}

		/// <summary>
		/// The allowAlternativeAuthentication argument is ignored here.
		/// </summary>
		public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication)
		{
			return Task.FromResult(Availability == FingerprintAvailability.Available);
		}

		public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication)
		{
			return Task.FromResult(Availability);
		}

		/// <summary>
		/// Unlike Plugin.Fingerprint, this shows no dialog: it stores the request in LastRequest
		/// and gives Answer, or NotAvailable when Availability is not Available.
		/// </summary>
		public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration request)
		{
			LastRequest = request;
			var status = Availability == FingerprintAvailability.Available ? Answer : FingerprintAuthenticationResultStatus.NotAvailable;
			return Task.FromResult(new FingerprintAuthenticationResult { Status = status });
		}
	}

	public static class CrossFingerprint
	{
		public static DeviceBiometrics Current { get; } = new DeviceBiometrics();
	}
}
