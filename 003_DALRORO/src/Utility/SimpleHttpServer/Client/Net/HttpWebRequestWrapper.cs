namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
  using System;
  using System.IO;
  using System.Net;
  using System.Threading;

  /// <summary>
  /// Silverlight offers only asynchronous HttpWebRequest calls; this wrapper waits on an event to
  /// make them look synchronous. Timeout, ContentLength and KeepAlive are kept here and are not set
  /// on the request.
  /// </summary>
  internal class HttpWebRequestWrapper : IHttpWebRequest
  {
    private readonly HttpWebRequest m_Req;

    private long m_contentlength;
    private int m_timeout;
    private bool m_keepalive;

    public HttpWebRequestWrapper(HttpWebRequest request)
    {
      m_Req = request;
    }

    #region IHttpWebRequest Members

    string IHttpWebRequest.Method
    {
      get
      {
        return m_Req.Method;
      }
      set
      {
        m_Req.Method = value;
      }
    }

    long IHttpWebRequest.ContentLength
    {
      get
      {
        return m_contentlength;
      }
      set
      {
        m_contentlength = value;
      }
    }

    int IHttpWebRequest.Timeout
    {
      get
      {
        return m_timeout;
      }
      set
      {
        m_timeout = value;
      }
    }

    bool IHttpWebRequest.KeepAlive
    {
      get
      {
        return m_keepalive;
      }
      set
      {
        m_keepalive = value;
      }
    }

    Stream IHttpWebRequest.GetRequestStream()
    {
      using (var evt = new ManualResetEvent(false))
      {
        Stream stream = null;
        Exception exception = null;
        bool completed = false;
        // On NetFull, we get callback on a threadpool thread.
        m_Req.BeginGetRequestStream(delegate(IAsyncResult ar)
        {
          if (ar.IsCompleted)
          {
            try
            {
              try
              {
                // On NetFull, we get an ObjectDisposedException(Exception from HRESULT: 0x80131623) if the write stream reader times out first, and the GC has cleaned the stream object
                stream = m_Req.EndGetRequestStream(ar);
              }
              catch (Exception e2)
              {
                exception = e2;
              }
            }
            finally
            {
              // Dont access evt if completed or we may crash; the waiter sets completed under the
              // same lock. A stream that comes too late is closed here.
              lock (evt)
              {
                if (!completed)
                {
                  evt.Set();
                }
                else if (stream != null)
                {
                  stream.Close();
                }
              }
            }
          }
        }, null);

        EndWait(evt, ref completed);
        if (exception != null)
        {
          // Rethrowing with throw replaces the stack trace with this location.
          throw exception;
        }
        return stream;
      }
    }

    IHttpWebResponse IHttpWebRequest.GetResponse()
    {
      using (var evt = new ManualResetEvent(false))
      {
        HttpWebResponse response = null;
        Exception exception = null;
        bool completed = false;
        m_Req.BeginGetResponse(delegate(IAsyncResult ar)
        {
          if (ar.IsCompleted)
          {
            try
            {
              try
              {
                response = m_Req.EndGetResponse(ar) as HttpWebResponse;
              }
              catch (Exception e2)
              {
                exception = e2;
              }
            }
            finally
            {
              // Dont access evt if completed or we may crash; the waiter sets completed under the
              // same lock. A response that comes too late is closed here.
              lock (evt)
              {
                if (!completed)
                {
                  evt.Set();
                }
                else if (response != null)
                {
                  response.Close();
                }
              }
            }
          }
        }, null);

        EndWait(evt, ref completed);
        if (exception != null)
        {
          throw exception;
        }

        return new HttpWebResponseWrapper(response);
      }
    }
    #endregion

    /// <summary>
    /// Waits up to the timeout for the callback's signal. completed is set after the wait, under
    /// the lock the callback takes, so a callback that comes later skips the event, which may
    /// already be disposed. Throws WebException when no signal came in time.
    /// </summary>
    private void EndWait(ManualResetEvent evt, ref bool completed)
    {
      evt.WaitOne(m_timeout);
      bool signalled;
      lock (evt)
      {
        completed = true;
        signalled = evt.WaitOne(0);
      }
      if (!signalled)
      {
        throw new WebException("Timeout", WebExceptionStatus.Timeout);
      }
    }
  }
}
