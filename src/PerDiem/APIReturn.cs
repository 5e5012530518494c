namespace PerDiem
{
    /// <summary>
    /// What a PerDiemAPI call gives back: the JSON in Data on success, otherwise the status in
    /// Error and the server's Message and Details.
    /// </summary>
    public class APIReturn
    {
        public string Data { get; set; }
        public string Error { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }

        public APIReturn(string data, string error, string message, string details)
        {
            Data = data;
            Error = error;
            Message = message;
            Details = details;
        }
    }
}
