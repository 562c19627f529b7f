// Stand-in for the cloud-center web client (JWCF.JWebClient): sends a GET or POST and reports the
// answer through an event. TResult is the caller's result type, made by the function given to the
// constructor from (success, message); the client library (RenteVan.Mvvm) derives JWebClient from
// JWebClient<JResult>. No network: every request completes on a worker thread with a failure.
// Not the real library; see README.md (stubs/).
using System;
using System.Threading;

namespace JWCF
{
    public class JWebClient<TResult>
    {
        const string Unreachable = "the cloud center cannot be reached";

        readonly Func<bool, string, TResult> result;

        public JWebClient(Func<bool, string, TResult> result)
        {
            this.result = result;
        }

        public event Action<TResult> OnSendGetCompleted;
        public event Action<TResult> OnSendPostCompleted;

        public void AsyncSendGet(string url)
        {
            ThreadPool.QueueUserWorkItem(_ => OnSendGetCompleted?.Invoke(result(false, Unreachable)));
        }

        public void AsyncSendPost(string url, string body)
        {
            ThreadPool.QueueUserWorkItem(_ => OnSendPostCompleted?.Invoke(result(false, Unreachable)));
        }
    }
}
