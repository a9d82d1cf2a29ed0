/*
 * Runs HTTP requests against a site one at a time, in priority order, on a BackgroundWorker.
 * NewRequest inserts into a locked list and starts the worker if idle; DoWork waits a random
 * delay, calls the matching SiteBasic method and retries failures; RunWorkerCompleted hands the
 * typed result to the request's callback and starts the next request. The request in flight is
 * kept in _workerRequest so a failure or cancel still reaches its callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;

namespace PoliteMangadexDL {
  public class HttpQueue {
    public delegate void Progress_cb(Progress result);
    public delegate void Result_cb(Progress result);

    public enum eType { get, post, delete, getBinary }

    /// <summary>
    /// Base for queued work: the subclass sets type, which picks the SiteBasic call and the result
    /// class. Higher priority runs first, and the callback gets the result, whose request field
    /// carries userData back.
    /// </summary>
    public abstract class Request {
      public eType type;
      public string url;
      public int priority;
      public int value;
      public int maximum;
      public string progressText = "???";
      public Result_cb callback;
      public object userData;
    }
    public class GetRequest : Request {
      public GetRequest() { type = eType.get; }
    }
    public class PostRequest : Request {
      public string parms = "";

      public PostRequest() { type = eType.post; }
    }
    public class GetBinaryRequest : Request {
      public bool reportResult;

      public GetBinaryRequest() { type = eType.getBinary; }
    }
    public class DeleteRequest : Request {
      public DeleteRequest() { type = eType.delete; }
    }

    /// <summary>
    /// Outcome of one request: success is set true only when the final attempt returned OK, and
    /// errMsg holds the exception message otherwise.
    /// </summary>
    public class Progress {
      public readonly Request request;
      public HttpStatusCode rspCode;
      public bool success;
      public string errMsg = "";

      protected Progress(HttpStatusCode rspCode, Request request) {
        this.rspCode = rspCode;
        this.request = request;
      }

      /// <summary>
      /// Chooses the result subclass matching the request type so callbacks can cast it; the typed
      /// results start at Unused status and only the fallback keeps the given code.
      /// </summary>
      public static Progress CreateFrom(HttpStatusCode rspCode, Request request) {

        Progress result;
        switch (request.type) {
          case eType.get:
            result = new GetResult(request);
            break;
          case eType.getBinary:
            result = new GetBinaryResult(request);
            break;
          case eType.post:
            result = new PostResult(request);
            break;
          case eType.delete:
            result = new DeleteResult(request);
            break;
          default:
            result = new Progress(rspCode, request);
            break;

        }
        return result;
      }
    }
    public class GetResult : Progress {
      public string page = "";

      public GetResult(Request request) : base(HttpStatusCode.Unused, request) { }
    }
    public class PostResult : Progress {
      public string page = "";

      public PostResult(Request request) : base(HttpStatusCode.Unused, request) { }
    }
    class DeleteResult : Progress {
      public string page = "";

      public DeleteResult(Request request) : base(HttpStatusCode.Unused, request) { }
    }
    public class GetBinaryResult : Progress {
      public bool cached;
      public long msec;
      /// <summary>
      /// Defaults to one shared empty stream, so the field is not null even when the download
      /// failed.
      /// </summary>
      public System.IO.MemoryStream stream = dummyStream;
      private static readonly System.IO.MemoryStream dummyStream = new System.IO.MemoryStream(0);

      public GetBinaryResult(Request request) : base(HttpStatusCode.Unused, request) { }
    }

    readonly BackgroundWorker _worker;
    readonly List<Request> _requests = new List<Request>();
    readonly SiteBasic _site;
    readonly System.Random _random = new System.Random();
    /// <summary>
    /// Set by DoWork and cleared by the completion handler; it lets a cancelled or faulted run
    /// still produce a failure result.
    /// </summary>
    Request _workerRequest;

    public HttpQueue(SiteBasic site) {
      _site = site;
      _worker = new BackgroundWorker {
        WorkerReportsProgress = true,
        WorkerSupportsCancellation = true
      };

      _worker.DoWork += _worker_DoWork;
      _worker.ProgressChanged += _worker_ProgressChanged;
      _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
    }

    public void NewRequest(Request request) {
      lock (_requests) {
        // Counts the leading requests whose priority is at least the new one, so equal priorities
        // stay first in, first out. With priorities [5, 5, 3], a new 5 goes at index 2.
        var count = _requests.TakeWhile(req => request.priority <= req.priority).Count();
        _requests.Insert(count, request);
      }

      _startNext();
    }

    /// <summary>
    /// The running request still reaches its callback, marked "Cancelled" once DoWork notices after
    /// its current attempt.
    /// </summary>
    public void Cancel() {
      lock (_requests) {
        if (_worker.IsBusy)
          _worker.CancelAsync();
        _requests.Clear();
      }
    }

    public int Count() {
      lock (_requests) {
        return _requests.Count;
      }
    }

    public SiteBasic GetSiteBasic { get { return _site; } }

    private void _startNext() {
      lock (_requests) {
        // The lock and busy check together keep a single request in flight; each request leaves
        // the list before it starts.
        if(_worker.IsBusy || _requests.Count <= 0)
          return;
        Request request = _requests[0];
        _requests.RemoveAt(0);
        _worker.RunWorkerAsync(request);
      }
    }

    private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

      // On a cancel or an exception that escaped DoWork, e.Result is not read; a failure result is
      // built from the saved request instead.
      if (e.Cancelled || e.Error != null) {
        if (_workerRequest != null) {
          var result = Progress.CreateFrom(HttpStatusCode.Unused, _workerRequest);
          _workerRequest = null;
          result.success = false;
          result.errMsg = e.Error != null ? e.Error.Message : "Cancelled";
          result.request?.callback?.Invoke(result);
        }
      } else {
        _workerRequest = null;
        var result = (Progress)e.Result;
        result.request?.callback?.Invoke(result);
      }
      // Started after the callback, so a request the callback queues can take priority over
      // older ones; also after a cancel, for requests queued since (Cancel cleared the rest).
      _startNext();
    }

    private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e) { }

    private void _worker_DoWork(object sender, DoWorkEventArgs e) {
      if (e.Argument == null)
        return;

      var bw = sender as BackgroundWorker;
      var request = (Request)e.Argument;
      if (request?.url == null)
        return;

      _workerRequest = request;
      bool retry = true;
      // Up to six attempts: the first plus five retries.
      for (int i = 0; retry && i <= 5; i++) {
        retry = false;
        if (i > 0)
          Log.Append(RTLog.ELevel.NORMAL, "                Retrying ({0}/{1})", i, 5);
        // Waits before every attempt, the first included, for a random time between the delay
        // settings in seconds: min 2 and max 5 gives 2000 to 5000 ms.
        if(!Global.LOCAL_DEBUG) {
          var minMs = Global.settings.delayMin * 1000;
          var interval = (Global.settings.delayMax - Global.settings.delayMin) * 1000;
          Thread.Sleep((int) (minMs + _random.NextDouble() * interval));
        }

        switch (request.type) {
          case eType.get:
            var resultGet = new GetResult(request);
            try {
              (resultGet.rspCode, resultGet.page) = _site.DoGet(request.url);
              // A non-OK code returned without an exception fails the request without a retry.
              resultGet.success = resultGet.rspCode == HttpStatusCode.OK;
            } catch(SiteException err) {
              resultGet.success = false;
              resultGet.errMsg = err.Message;
              // The status of the failed attempt decides, so codes like NotFound are not retried
              // and reach the callback.
              resultGet.rspCode = err.rspCode;
              if(!Global.dontRetryCodes.Contains(resultGet.rspCode))
                retry = true;
            }
            // Each attempt overwrites e.Result, so the callback sees only the last attempt.
            e.Result = resultGet;
            break;
          case eType.post:
            var resultPost = new PostResult(request);
            try {
              (resultPost.rspCode, resultPost.page) = _site.DoPost(request.url, ((PostRequest)request).parms);
              resultPost.success = resultPost.rspCode == HttpStatusCode.OK;
            } catch(SiteException err) {
              resultPost.success = false;
              resultPost.errMsg = err.Message;
              resultPost.rspCode = err.rspCode;
              if(!Global.dontRetryCodes.Contains(resultPost.rspCode))
                retry = true;
            }
            e.Result = resultPost;
            break;
          case eType.delete:
            var resultDel = new DeleteResult(request);
            try {
              (resultDel.rspCode, resultDel.page) = _site.DoDelete(request.url);
              resultDel.success = resultDel.rspCode == HttpStatusCode.OK;
            } catch(SiteException err) {
              resultDel.success = false;
              resultDel.errMsg = err.Message;
              resultDel.rspCode = err.rspCode;
              if(!Global.dontRetryCodes.Contains(resultDel.rspCode))
                retry = true;
            }
            e.Result = resultDel;
            break;
          case eType.getBinary:
            var resultBin = new GetBinaryResult(request);
            try {
              var reportResult = ((GetBinaryRequest) request).reportResult;
              (resultBin.rspCode, resultBin.stream, resultBin.cached, resultBin.msec) = _site.DoGetBinary(request.url, i, null, reportResult);
              resultBin.success = resultBin.rspCode == HttpStatusCode.OK;
            } catch(SiteException err) {
              resultBin.success = false;
              resultBin.errMsg = err.Message;
              resultBin.rspCode = err.rspCode;
              if(!Global.dontRetryCodes.Contains(resultBin.rspCode))
                retry = true;
            } catch (Exception err) {
              resultBin.success = false;
              resultBin.errMsg = err.Message;
              if(!Global.dontRetryCodes.Contains(resultBin.rspCode))
                retry = true;
            }
            e.Result = resultBin;
            break;
        }

        // Checked after each attempt: a pending cancel stops retrying and marks the run cancelled,
        // so the completion handler reports "Cancelled" instead of this result.
        if(bw != null && bw.CancellationPending) {
          e.Cancel = true;
          retry = false;
        }
      }
    }

  }
}
