namespace MasterLink.Entities.Responses
{
    /// <summary>
    /// The outcome of a request: IsSuccess with its Result, or the Message that tells what failed.
    /// </summary>
    public class Response<T>
    {
        public bool IsSuccess { get; set; }

        public T Result { get; set; }

        public string Message { get; set; }
    }
}
