namespace PelvaVio.UiCore.DataHandlers
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using PelvaVio.UiCore.Evaluation;
    using ZenteVel.ConfigMng;
    using ZenteVel.DataHandlers;
    using ZenteVel.Memory;

    /// <summary>
    /// Implements functionality which returns a setting's value by evaluating a trigger group with it.
    /// If only one setting is defined to meet the condition evaluated in the trigger group, then the value of said setting
    /// is returned. Otherwise the actions defined are returned.
    /// </summary>
    public class TriggerGroupDataHandler : IDataHandler
    {
        /// <summary>
        ///  <see langword="true"/> if trigger group should return the value of the items in the trigger group.
        /// </summary>
        private readonly bool _isValue = true;

        /// <summary>
        ///  Handle to the <see langword="class"/> TriggerGroupDataHandler which stores the XML which details how to evaluate the trigger group with a reflective <see cref="IFindControl"/>.
        /// </summary>
        private readonly XElement _ConfigXml;

        /// <summary>Initializes a new instance of the <see langword="class"/> TriggerGroupDataHandler.</summary>
        /// <param name="ConfigInfo">
        /// The XML which details how to evaluate the trigger group.
        /// </param>
        public TriggerGroupDataHandler(XElement ConfigInfo)
        {
            // The single-argument form keeps value mode, with _isValue true.
            this._ConfigXml = ConfigInfo;
        }

        /// <summary>Initializes a new instance of the <see langword="class"/> TriggerGroupDataHandler.</summary>
        /// <param name="ConfigInfo">
        /// The XML which details how to evaluate the trigger group.
        /// </param>
        /// <param name="isValue">
        /// <see langword="true"/> if trigger group should return the value of the items in the trigger group.
        /// </param>
        public TriggerGroupDataHandler(XElement ConfigInfo, bool isValue)
        {
            this._ConfigXml = ConfigInfo;
            this._isValue = isValue;
        }

        #region IDataHandler

        /// <summary>
        /// Returns an actions string with the actions defined by the met trigger in trigger group or the value of the first met trigger.
        /// </summary>
        /// <param name="ExternalDs"> Not used. </param>
        /// <param name="ExternalHost"> External reflective tree containing the controls which are to be evaluated. </param>
        /// <param name="Value"> Not used. </param>
        /// <returns> actions string or back list value. </returns>
        public Val Convert(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            // A TriggerGroup child element is required in the config. ExternalDs and Value play no
            // part.
            var TriggresMet = TriggerGroups.ProcessTriggerGroup(ExternalHost, this._ConfigXml.Element("TriggerGroup"));
            Val result;
            if (_isValue)
            {
                // Only the first met trigger is used. When none is met the result is null, which
                // callers must handle.
                result = TriggresMet.Count > 0 ? Eval.ParseAttribute(TriggresMet[0]) : null;
            }
            else
            {
                // All met triggers become actions, in the order returned. When none is met this is
                // an empty action list.
                result = new ActionsVal(new List<string>(TriggresMet));
            }

            return result;
        }

        /// <summary>Not supported.</summary>
        /// <param name="ExternalDs">Not used.</param>
        /// <param name="ExternalHost">Not used.</param>
        /// <param name="Value">Not used.</param>
        /// <returns>Not used.</returns>
        public Val ConvertBack(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            // This handler is one-way: results come from evaluated controls, so there is nothing
            // to write back.
            throw new NotSupportedException();
        }
        #endregion
    }
}
