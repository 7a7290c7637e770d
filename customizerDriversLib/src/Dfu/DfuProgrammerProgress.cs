/*
 * Maps per-operation progress onto one overall 0–100 percent. Each operation's share is its size
 * times its weight, divided by the sum over all operations. Callers call GetNextOp once before
 * each operation, in the same order as the sizes, and then Finished.
 */
using System;
using System.Collections.Generic;

namespace customizerDriversLib.Dfu
{
    public class DfuProgrammerProgress
    {
        private readonly List<int> _dataSizes;
        private readonly List<double> _weights;
        private readonly IProgress<double>? _userProgress;
        private readonly double _weightedTotal;
        private int _currentItem;
        private double _lastProgressTotal;
        private readonly IProgress<double> _internalProgress;

        public DfuProgrammerProgress(ICollection<int> dataSizes, ICollection<double> weights, IProgress<double>? userProgress)
        {
            _dataSizes = new List<int>(dataSizes);
            _weights = new List<double>(weights);
            _userProgress = userProgress;
            // The value -1 means no operation has started, so the first GetNextOp reports 0
            // instead of adding a share.
            _currentItem = -1;
            _lastProgressTotal = 0.0;

            _weightedTotal = ItemsWeightedTotal();
            // The same reporter is returned for every operation. It reads _currentItem at report
            // time, so a report always counts toward the latest operation.
            _internalProgress = new InternalProgress(ReadWriteProgress);
        }

        public IProgress<double> GetNextOp()
        {
            if (_currentItem >= _dataSizes.Count)
            {
                throw new InvalidOperationException("The number of operations exceeds the maximum operations.");
            }

            // This should be after the progress report is assigned.  Otherwise,
            // the first progress report returns 100 and not 0.
            if (_currentItem != -1)
            {
                // Closes out the previous operation by adding its full share.
                _lastProgressTotal += ItemWeightedPercent(100);
            }

            _userProgress?.Report(_lastProgressTotal);
            _currentItem++;

            return _internalProgress;
        }

        private void ReadWriteProgress(double progress)
        {
            // For example, with sizes 100, 100, 100 and weights 0.25, 1.0, 0.25, the total is 150.
            // At 50% of the second operation, the report is 16.67 + 33.33 = 50.
            _userProgress?.Report(_lastProgressTotal + ItemWeightedPercent(progress));
        }

        public void Finished()
        {
            // Reports exactly 100, whatever the rounding of the summed shares.
            _userProgress?.Report(100.0);
        }

        private double ItemWeightedTotal()
        {
            return _dataSizes[_currentItem] * _weights[_currentItem];
        }

        private double ItemWeightedPercent(double percent)
        {
            return ItemWeightedTotal() / _weightedTotal * percent;
        }

        private double ItemsWeightedTotal()
        {
            double total = 0.0;

            for (int i = 0; i < _dataSizes.Count; i++)
            {
                total += _dataSizes[i] * _weights[i];
            }

            return total;
        }

        // Reports the passed in progress to a prewritten action
        private class InternalProgress : IProgress<double>
        {
            private readonly Action<double> _action;

            public InternalProgress(Action<double> action)
            {
                _action = action;
            }

            public void Report(double value)
            {
                _action.Invoke(value);
            }
        }
    }
}
