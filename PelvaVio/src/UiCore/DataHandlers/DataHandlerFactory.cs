/*
 * Turns a list of handler elements into one composite value conversion. The constructor builds
 * every handler once. Both directions then pass the same memory and host to each handler and
 * thread the value through them, so each handler receives the previous one's output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;

namespace PelvaVio.UiCore.DataHandlers
{
    /// <summary>
    /// A chain of value handlers, one per element, named by the handler class:
    /// ValDataHandler, J1939SpnDataHandler, RoundToIntervalDataHandler, MemMapDataHandler,
    /// TriggerGroupDataHandler (IsValue="False" gives the met results as actions) and
    /// PercentToAbsConvDataHandler (RelOrAbsSettingKey, BaseSettingKey, Reverse="True").
    /// Convert runs the handlers in document order, ConvertBack in reverse order.
    /// </summary>
    public class DataHandlerFactory : IDataHandler
    {
        private readonly List<IDataHandler> _Handlers;

        public DataHandlerFactory(List<XElement> HandlerElements)
        {
            // Handlers are built here, so an unknown element name fails construction with an
            // ArgumentException and not at the first conversion. An empty list gives a chain that
            // returns each value unchanged.
            _Handlers = HandlerElements.Select(Create).ToList();
        }

        public Val Convert(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            foreach (IDataHandler handler in _Handlers)
            {
                Value = handler.Convert(ExternalDs, ExternalHost, Value);
            }
            return Value;
        }

        public Val ConvertBack(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            // Walking backwards undoes the steps in the opposite order: with handlers A then B,
            // Convert computes B(A(v)) and ConvertBack computes A'(B'(v)).
            for (int i = _Handlers.Count - 1; i >= 0; i--)
            {
                Value = _Handlers[i].ConvertBack(ExternalDs, ExternalHost, Value);
            }
            return Value;
        }

        private static IDataHandler Create(XElement Element)
        {
            switch (Element.Name.LocalName)
            {
                case nameof(ValDataHandler):
                    return new ValDataHandler(Element);
                case nameof(J1939SpnDataHandler):
                    return new J1939SpnDataHandler(Element);
                case nameof(RoundToIntervalDataHandler):
                    return new RoundToIntervalDataHandler(Element);
                case nameof(MemMapDataHandler):
                    return new MemMapDataHandler(Element);
                case nameof(TriggerGroupDataHandler):
                    // Any IsValue other than the exact text False, including a missing attribute,
                    // passes true.
                    return new TriggerGroupDataHandler(Element, ConfigSource.GetAttribute(Element, "IsValue") != "False");
                case nameof(PercentToAbsConvDataHandler):
                    return new PercentToAbsConvDataHandler(ConfigSource.GetAttribute(Element, "RelOrAbsSettingKey"),
                        ConfigSource.GetAttribute(Element, "BaseSettingKey"), ConfigSource.GetAttribute(Element, "Reverse") == "True");
                default:
                    throw new ArgumentException("Unknown data handler " + Element.Name.LocalName + ".", "HandlerElements");
            }
        }
    }
}
