namespace EvsaLix.UI.Controllers
{
    /// <summary>
    /// What licensing a product gave: success or not, and the message to show.
    /// </summary>
    public sealed class LicenseResult
    {
        private LicenseResult(bool isSuccess, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
        }

        public bool IsSuccess { get; }

        public string Message { get; }

        public static LicenseResult Success(string message) => new LicenseResult(true, message);

        public static LicenseResult Failure(string message) => new LicenseResult(false, message);
    }
}
