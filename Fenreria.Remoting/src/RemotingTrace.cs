/*
 * Formats remoting messages, transport headers and property dictionaries as tab-indented text for
 * tracing, and exposes a shared trace source. Each section header is written only when there is at
 * least one entry, so empty parts add nothing. Trailing whitespace is trimmed from the public
 * results.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Diagnostics;
using System.Runtime.Remoting.Messaging;
using System.Text;
using EvsaLix.Diagnostics;

namespace Fenreria.Remoting
{
  public static class RemotingTrace
  {
    #region Constructors

    static RemotingTrace()
    {
      // Built once, in the type's static constructor, around a TraceSource with a fixed name, so
      // every caller shares the same source.
      Source = new TraceHelper(new TraceSource("Fenreria.Remoting.Trace"));
    }
    #endregion

    #region Properties

    internal static TraceHelper Source { get; }
    #endregion

    #region Methods

    public static string GetMessageTrace(IMessage message, ITransportHeaders headers)
    {
      if ((message == null) && (headers == null))
      {
        // With only one argument null, the other section is still formatted. The null section adds
        // nothing.
        return string.Empty;
      }

      var sb = new StringBuilder();
      GetMessageTrace(message, sb);
      GetMessageTrace(headers, sb);

      return sb.ToString().TrimEnd();
    }

    public static string GetMessageTrace(IDictionary props)
    {
      var stringBuilder = new StringBuilder();
      bool first = true;
      foreach (object key in props.Keys)
      {
        if (first)
        {
          // The header goes in before the first key only, so an empty dictionary gives an empty
          // string.
          stringBuilder.AppendLine("\tprops=");
          first = false;
        }

        stringBuilder.AppendLine($"\t\t{{ {key}: {props[key]} }}");
      }
      return stringBuilder.ToString().TrimEnd();
    }

    private static void GetMessageTrace(IMessage message, StringBuilder stringBuilder)
    {
      // A message without a property dictionary is skipped entirely, even its type line.
      if ((message == null) || (message.Properties?.Keys == null))
      {
        return;
      }
      stringBuilder.AppendLine("\tmessageType=" + message.GetType().FullName + " ");

      var call = message as IMethodCallMessage;
      if (call != null)
      {
        // Type.GetType returns null for a name it cannot resolve. In that case the type part is
        // left empty rather than throwing.
        stringBuilder.AppendLine("\tmessage=call " + call.MethodName + " on " + Type.GetType(call.TypeName)?.FullName);
        return;
      }

      var ret = message as IMethodReturnMessage;
      if (ret != null)
      {
        // A null return value is written as the word "null", and a message that is neither a call
        // nor a return gets only its type line.
        stringBuilder.AppendLine("\tmessage=return " + (ret.ReturnValue?.GetType().FullName ?? "null") + " for call to " + ret.MethodName + " on " +
          Type.GetType(ret.TypeName)?.FullName);
      }
    }

    private static void GetMessageTrace(ITransportHeaders headers, StringBuilder stringBuilder)
    {
      if (headers == null)
      {
        return;
      }

      bool first = true;

      foreach (DictionaryEntry entry in headers)
      {
        if (first)
        {
          stringBuilder.AppendLine("\theaders=");
          first = false;
        }

        stringBuilder.AppendLine($"\t\t{{ {entry.Key}: {entry.Value} }}");
      }
    }
    #endregion
  }
}
