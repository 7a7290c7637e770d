/*
 * Holds the timing and product-ID settings a Device reads, built through a fluent builder that
 * validates them. DeviceConfigBuilder collects nullable values: Default or DebugDefault fill in
 * all four timings, setters override single values, and Build checks ranges before passing itself
 * to the internal constructor. DeviceConfig copies the values once in Init, so later changes to
 * the builder do not reach a built config. All times are in milliseconds.
 */
using System;
using System.Collections.Generic;


namespace customizerDriversLib.Entry
{
  public class DeviceConfig
  {
    private int _replyTimeout;
    private int _writeTimeout;
    private int? _heartbeatTime;
    private int? _lossOfCommsTimeout;

    private IReadOnlyCollection<int> _productIds;


    /// <summary>
    /// Starts from Default, so heartbeat 5000 and loss of comms 20000 stay on, then overrides both
    /// timeouts. It calls Init directly rather than Build, so Build's range checks do not apply to
    /// these two values.
    /// </summary>
    public DeviceConfig(
      int replyTimeout,
      int writeTimeout)
    {
      var builder = new DeviceConfigBuilder()
        .Default()
        .SetReplyTimeout(replyTimeout)
        .SetWriteTimeout(writeTimeout);

      Init(builder);
    }

    internal DeviceConfig(
      DeviceConfigBuilder builder)
    {
      Init(builder);
    }

    private void Init(DeviceConfigBuilder builder)
    {
      // Value throws if a timeout is unset; Build checks both before calling the internal
      // constructor.
      _replyTimeout = builder.ReplyTimeout.Value;
      _writeTimeout = builder.WriteTimeout.Value;
      _heartbeatTime = builder.HeartbeatInterval;
      _lossOfCommsTimeout = builder.LossOfCommsTimeout;

      // Copied into a new list, so later AddProductId calls on the builder do not change this
      // config.
      _productIds = new List<int>(builder.ProductIds).AsReadOnly();
    }


    public int ReplyTimeout => _replyTimeout;
    public int WriteTimeout => _writeTimeout;

    /// <summary>
    /// Null means Device runs no heartbeat or no loss-of-comms timer, respectively.
    /// </summary>
    public int? HeartbeatTime => _heartbeatTime;
    public int? LossOfCommsTimeout => _lossOfCommsTimeout;
    public IReadOnlyCollection<int> ProductIds => _productIds;

    public static DeviceConfig Default()
    {
      return new DeviceConfigBuilder().Default().Build();
    }

    public static DeviceConfig DebugDefault()
    {
      return new DeviceConfigBuilder().DebugDefault().Build();
    }
  }

  public class DeviceConfigBuilder
  {
    private int? _replyTimeout;
    private int? _writeTimeout;
    private int? _heartbeatInterval;
    private int? _lossOfCommsTimeout;

    private readonly List<int> _productIds;

    public DeviceConfigBuilder()
    {
      _productIds = new List<int>();
    }


    public int? ReplyTimeout => _replyTimeout;
    public int? WriteTimeout => _writeTimeout;
    public int? HeartbeatInterval => _heartbeatInterval;
    public int? LossOfCommsTimeout => _lossOfCommsTimeout;
    /// <summary>
    /// Exposed as the live list, so callers can add to it directly without going through
    /// AddProductId.
    /// </summary>
    public ICollection<int> ProductIds => _productIds;


    /// <summary>
    /// Sets all four timings. DebugDefault raises the reply and write timeouts to 10000 and keeps
    /// the other two the same.
    /// </summary>
    public DeviceConfigBuilder Default()
    {
      _replyTimeout = 5_000;
      _writeTimeout = 5_000;
      _heartbeatInterval = 5_000;
      _lossOfCommsTimeout = 20_000;

      return this;
    }

    public DeviceConfigBuilder DebugDefault()
    {
      _replyTimeout = 10_000;
      _writeTimeout = 10_000;
      _heartbeatInterval = 5_000;
      _lossOfCommsTimeout = 20_000;

      return this;
    }


    public DeviceConfigBuilder SetReplyTimeout(int replyTimeout)
    {
      _replyTimeout = replyTimeout;
      return this;
    }

    public DeviceConfigBuilder SetWriteTimeout(int writeTimeout)
    {
      _writeTimeout = writeTimeout;
      return this;
    }

    public DeviceConfigBuilder SetHeartbeat(int heartbeatTime)
    {
      _heartbeatInterval = heartbeatTime;
      return this;
    }

    public DeviceConfigBuilder DisableHeartbeat()
    {
      _heartbeatInterval = null;
      return this;
    }

    /// <summary>
    /// This setter demands at least 1000 ms, which is stricter than Build, where any positive value
    /// passes.
    /// </summary>
    public DeviceConfigBuilder SetLossOfComms(int lossOfCommsTimeout)
    {
      if (lossOfCommsTimeout < 1000)
        throw new ArgumentOutOfRangeException(nameof(lossOfCommsTimeout), "Must be one second or greater.");

      _lossOfCommsTimeout = lossOfCommsTimeout;
      return this;
    }

    public DeviceConfigBuilder DisableLossOfComms()
    {
      _lossOfCommsTimeout = null;
      return this;
    }

    /// <summary>
    /// Uses the heartbeat set so far, so call it after Default or SetHeartbeat. Example: heartbeat
    /// 5000 and multiple 4 give 20000. A multiple of 0 or less gives a value that Build rejects.
    /// </summary>
    public DeviceConfigBuilder SetLossOfCommsAsAMultipleOfHeartbeat(int lossOfCommsMultiple)
    {
      if (!_heartbeatInterval.HasValue)
        throw new InvalidOperationException("Heartbeat is not enabled.");

      _lossOfCommsTimeout = _heartbeatInterval * lossOfCommsMultiple;
      return this;
    }


    /// <summary>
    /// Duplicates are kept; negative IDs are rejected only at Build.
    /// </summary>
    public DeviceConfigBuilder AddProductIds(IEnumerable<int> productIds)
    {
      _productIds.AddRange(productIds);
      return this;
    }

    public DeviceConfigBuilder AddProductId(int productId)
    {
      _productIds.Add(productId);
      return this;
    }


    /// <summary>
    /// The checks run in order and the first failure throws. The reply timeout must be set and at
    /// least 100, and the write timeout set and at least 10. If set, the heartbeat must be at least
    /// 500 and the loss of comms at least 1. No product ID may be negative, so zero is accepted.
    /// </summary>
    public DeviceConfig Build()
    {
      if (!_replyTimeout.HasValue)
        throw new InvalidOperationException("The reply timeout was not set.");

      if (_replyTimeout.Value < 100)
        throw new InvalidOperationException("The reply timeout must be positive and at least 100 ms.");


      if (!_writeTimeout.HasValue)
        throw new InvalidOperationException("The write timeout was not set.");

      if (_writeTimeout.Value < 10)
        throw new InvalidOperationException("The write timeout must be positive and at least 10 ms.");


      if (_heartbeatInterval.HasValue && _heartbeatInterval.Value < 500)
        throw new InvalidOperationException("The heartbeat interval must be positive and at least 500 ms.");

      if (_lossOfCommsTimeout.HasValue && _lossOfCommsTimeout.Value < 1)
        throw new InvalidOperationException("The loss-of-comms timeout must be positive.");


      foreach (var productId in _productIds)
      {
        if (productId < 0)
          throw new InvalidOperationException($"Product ID {productId} is invalid.");
      }

      return new DeviceConfig(this);
    }
  }
}
