/*
 * Runs the request/reply exchanges that set up a connection. AutoInitializationSequence builds
 * five sequences on one connection and starts them all at once, without waiting between them. It
 * reports Completed after the fifth success, or Error on the first failure. Each sequence sends
 * one request SNAC and checks that the reply has the expected type. On a match it stores what it
 * needs in Connection.Data and raises its own Completed; a reply of any other type raises Error.
 */
namespace lanvaria.Objects.ICQ2
{
  using System;

  /// <summary>
  /// Used for initialization of AIM connection
  /// </summary>
  public sealed class AutoInitializationSequence
  {
    private const int SequenceCount = 5;

    private IcbmRequestParameterInfoSequence s1;
    private RateLimitInitializationSequence s2;
    private LocationRightsRequestSequence s3;
    private RequestSsiRightsSequence s4;
    private RequestSsiDataSequence s5;

    /// <summary>
    /// Counts successes since the last Start. Start resets it, so a restarted run needs all five
    /// again.
    /// </summary>
    private int okCount;

    /// <summary>
    /// Set by the first reported error, so Error is raised once per Start.
    /// </summary>
    private bool isError;

    public AutoInitializationSequence(ISnacConnection connection)
    {
      s1 = new IcbmRequestParameterInfoSequence(connection);
      s1.Completed+=new SnacEventHandler(SequenceCompleted);
      s1.Error+=new EventHandler(SequenceError);

      s2 = new RateLimitInitializationSequence(connection);
      s2.Completed+=new SnacEventHandler(SequenceCompleted);
      s2.Error+=new EventHandler(SequenceError);

      s3 = new LocationRightsRequestSequence(connection);
      s3.Completed+=new SnacEventHandler(SequenceCompleted);
      s3.Error+=new EventHandler(SequenceError);

      s4 = new RequestSsiRightsSequence(connection);
      s4.Completed+=new SnacEventHandler(SequenceCompleted);
      s4.Error+=new EventHandler(SequenceError);

      s5 = new RequestSsiDataSequence(connection);
      s5.Completed+=new SnacEventHandler(SequenceCompleted);
      s5.Error+=new EventHandler(SequenceError);
    }

    public void Start()
    {
      isError = false;
      okCount=0;

      // Completion is counted, not ordered, so the five sequences may finish in any order.
      s1.Start();
      s2.Start();
      s3.Start();
      s4.Start();
      s5.Start();
    }

    public event EventHandler Error;

    public event EventHandler Completed;

    private void SequenceError(object sender, System.EventArgs e)
    {
      if(isError)
        return;
      else
        isError=true;

      EventHandler ev;
      ev = Error;
      if(ev!=null) ev(this, e);
    }

    /// <summary>
    /// Completions are counted without regard to which sequence sent them. The Completed event
    /// carries the arguments of whichever sequence finished last.
    /// </summary>
    private void SequenceCompleted(object sender, SnacEventArgs e)
    {
      okCount++;
      if(okCount==SequenceCount)
      {
        EventHandler ev;
        ev = Completed;
        if(ev!=null) ev(this, e);
      }
    }
  }

  public sealed class IcbmRequestParameterInfoSequence : SnacSequence
  {
    public IcbmRequestParameterInfoSequence(ISnacConnection connection) : base(connection)
    {
    }

    public void Start()
    {
      SendSnac(new IcbmRequestParameterInfoSnac(), new SnacEventHandler(Step1));
    }

    private void Step1(object sender, SnacEventArgs e)
    {
      IcbmParameterInfoSnac ourSnac = e.Snac as IcbmParameterInfoSnac;
      if(ourSnac!=null)
      {
        Connection.Data.IcbmParameterInfo = ourSnac.ParameterInfo;
        OnCompleted(e);
      }
      else
        OnError(e);
    }
  }

  public sealed class RateLimitInitializationSequence : SnacSequence
  {
    public RateLimitInitializationSequence(ISnacConnection connection) : base(connection)
    {
    }

    public void Start()
    {
      SendSnac(new RateInfoRequestSnac(), new SnacEventHandler(Step1));
    }

    private void Step1(object sender, SnacEventArgs e)
    {
      RateInfoSnac ourSnac = e.Snac as RateInfoSnac;
      if(ourSnac==null)
      {
        OnError(e);
        return;
      }

      // The acknowledgement lists the rate class of every info block, in the reply's order. For
      // example, blocks with classes 1, 2 and 3 yield {1, 2, 3}.
      ushort[] rateClasses = new ushort[ourSnac.InfoBlocks.Length];
      for(int i=0 ; i<rateClasses.Length ; i++)
        rateClasses[i] = ourSnac.InfoBlocks[i].RateClass;

      Connection.Data.RateCommandsBlocks = ourSnac.CommandsBlocks;
      Connection.Data.RateInfoBlocks = ourSnac.InfoBlocks;

      // The acknowledgement is sent on the connection directly, with no reply handler, and
      // completion does not wait for any answer to it.
      Connection.Send(new RateAckSnac(rateClasses));
      OnCompleted(e);
    }
  }

  public sealed class LocationRightsRequestSequence : SnacSequence
  {
    public LocationRightsRequestSequence(ISnacConnection connection) : base(connection)
    {
    }

    public void Start()
    {
      SendSnac(new LocationRightsRequestSnac(), new SnacEventHandler(Step1));
    }

    private void Step1(object sender, SnacEventArgs e)
    {
      LocationRightsSnac ourSnac = e.Snac as LocationRightsSnac;
      if(ourSnac!=null)
      {
        Connection.Data.MaxLocationInfoLength = ourSnac.MaxInfoLength;
        OnCompleted(e);
      }
      else
        OnError(e);
    }
  }

  public sealed class RequestSsiRightsSequence : SnacSequence
  {
    public RequestSsiRightsSequence(ISnacConnection connection) : base(connection)
    {
    }

    public void Start()
    {
      SendSnac(new SsiRightsRequestSnac(), new SnacEventHandler(Step1));
    }

    /// <summary>
    /// Only the reply type is checked; nothing from this reply is stored.
    /// </summary>
    private void Step1(object sender, SnacEventArgs e)
    {
      SsiRightsSnac ourSnac = e.Snac as SsiRightsSnac;
      if(ourSnac!=null)
      {
        OnCompleted(e);
      }
      else
        OnError(e);
    }
  }
}
