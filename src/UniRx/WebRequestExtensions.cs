/*
 * Wraps WebRequest's Begin/End asynchronous pairs as observables that abort the request if the
 * subscription is disposed before the response arrives. Both public methods pass their own Begin
 * and End methods to one shared helper, which starts the call when subscribed.
 */
using System;
using System.Threading;
using System.Net;

namespace UniRx
{
    public static class WebRequestExtensions
    {
        static IObservable<TResult> AbortableDeferredAsyncRequest<TResult>(Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, TResult> end, WebRequest request)
        {
            return Observable.Create<TResult>(observer =>
            {
                // Starts at -1 so that whichever comes first, the End callback or disposal, raises
                // it to 0. Disposal aborts only when it gets there first; if End already ran,
                // disposal sees 1 and does nothing.
                int isCompleted = -1;

                // Invoking the function that FromAsyncPattern returns starts the Begin call at
                // once, inside this subscription.
                var subscription = Observable.FromAsyncPattern<TResult>(begin, ar =>
                {
                    try
                    {
                        Interlocked.Increment(ref isCompleted);
                        return end(ar);
                    }
                    catch (WebException e)
                    {
                        // An aborted request makes End throw with RequestCanceled; that case
                        // yields default(TResult), null here, rather than an error.
                        if (e.Status == WebExceptionStatus.RequestCanceled)
                        {
                            return default(TResult);
                        }
                        else
                        {
                            throw;
                        }
                    }
                })()
                .Subscribe(observer);

                return Disposable.Create(() =>
                {
                    if (Interlocked.Increment(ref isCompleted) == 0)
                    {
                        subscription.Dispose();
                        request.Abort();
                    }
                });
            });
        }

        public static IObservable<WebResponse> GetResponseAsObservable(this WebRequest request)
        {
            return AbortableDeferredAsyncRequest<WebResponse>(
                request.BeginGetResponse,
                request.EndGetResponse,
                request);
        }

        public static IObservable<System.IO.Stream> GetRequestStreamAsObservable(this WebRequest request)
        {
            return AbortableDeferredAsyncRequest<System.IO.Stream>(
                request.BeginGetRequestStream,
                request.EndGetRequestStream,
                request);
        }
    }
}
