// Stand-in for the cloud-center web client (JWCF.JWebClient): sends a GET or POST and reports the
// answer through an event. TResult is the caller's result type, made by the function given to the
// constructor from (success, message); the client library (RenteVan.Mvvm) derives JWebClient from
// JWebClient<JResult>. No network: a POST to the cloud API is answered by CloudCenter (its JSON as
// the message), any other address fails. The answer comes from a worker thread and is raised on
// the caller's synchronization context when it has one, as a web client's completion is.
// Not the real library; see README.md (stubs/).
using System;
using System.Threading;

namespace JWCF
{
    public class JWebClient<TResult>
    {
        const string Unreachable = "the address cannot be reached";

        readonly Func<bool, string, TResult> result;

        public JWebClient(Func<bool, string, TResult> result)
        {
            this.result = result;
        }

        public event Action<TResult> OnSendGetCompleted;
        public event Action<TResult> OnSendPostCompleted;

        public void AsyncSendGet(string url)
        {
            Complete(() => result(false, Unreachable), r => OnSendGetCompleted?.Invoke(r));
        }

        public void AsyncSendPost(string url, string body)
        {
            Complete(() =>
            {
                string answer = CloudCenter.Post(url, body);
                return answer == null ? result(false, Unreachable) : result(true, answer);
            }, r => OnSendPostCompleted?.Invoke(r));
        }

        static void Complete(Func<TResult> answer, Action<TResult> raise)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                TResult r = answer();
                if (context == null)
                    raise(r);
                else
                    context.Post(__ => raise(r), null);
            });
        }
    }
}
