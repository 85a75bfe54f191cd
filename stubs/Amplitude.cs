// Stand-in for the Amplitude analytics SDK: each event is printed, nothing is sent. It is no part of
// the game.
using System;
using System.Collections.Generic;
using System.Linq;

public class Amplitude {
  public static Amplitude Instance { get; } = new Amplitude();

  public void logEvent(string eventName, IDictionary<string, object> properties = null) {
    var values = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
    Console.WriteLine("event: " + eventName + values);
  }
}
