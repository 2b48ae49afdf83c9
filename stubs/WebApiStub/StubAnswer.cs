// Part of WebApiStub, the stand-in web API server (see Program.cs): an answer other than 200.
namespace SelmeTix.Stubs.WebApi
{
    public class StubAnswer
    {
        public StubAnswer(int status, string message)
        {
            Status = status;
            Message = message;
        }

        public int Status { get; private set; }

        public string Message { get; private set; }
    }
}
