using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.Sender.InputType;
using ZenteVel.Sender.YvalSpec;

namespace ZenteVel.Sender.Table
{
    /// <summary>
    /// A sender table in the device's form. BaseData holds MAX_TABLE_SIZE y values (in YUnit),
    /// then as many raw x words, sorted by x and padded by repeating the last pair, since a
    /// reader stops at the first repeated x.
    /// </summary>
    public class rSenderTable : SenderTable
    {
        public rSenderTable(SenderTable Table)
            : this(Table.Type, Table.YUnitType, Table.XUnit, Table.YUnit, Table.XValues, Table.YValues,
                  Table.NumOfEntries, Table.AvailableInputTypes)
        {
        }

        public rSenderTable(SenderType Type, string YUnitType, string XUnit, string YUnit,
            double[] X, double[] Y, int Count, List<AnalogInputType> AvailableTypes)
            : base(Type, YUnitType, XUnit, YUnit, X, Y, Count, AvailableTypes)
        {
        }

        public AnalogInputType InputType
        {
            get { return GetInputType(); }
        }

        public double[] BaseData { get; private set; }

        /// <summary>The device's own key byte, kept as read.</summary>
        public int sDeviceKey { get; set; }

        public override void Process(SenderYValSpecs Specs)
        {
            base.Process(Specs);
            if (!IsValid)
            {
                return;
            }
            int[] order = Enumerable.Range(0, NumOfEntries).OrderBy(i => XValues[i]).ToArray();
            BaseData = new double[2 * MAX_TABLE_SIZE];
            for (int i = 0; i < MAX_TABLE_SIZE; i++)
            {
                int point = order[Math.Min(i, order.Length - 1)];
                BaseData[i] = YValues[point];
                BaseData[i + MAX_TABLE_SIZE] = InputType.CalculateRaw(XValues[point]);
            }
        }
    }
}
