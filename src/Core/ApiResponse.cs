namespace PelraLix.Core
{
    /// <summary>
    /// The envelope of every answer of the PelraLix API: Error is 0 on success.
    /// </summary>
    public class ApiResponse<T>
    {
        public int Error { get; set; }

        public string Message { get; set; }

        public T Data { get; set; }
    }
}
