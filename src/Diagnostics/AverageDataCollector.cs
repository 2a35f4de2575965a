/*
 * Keeps a running arithmetic mean for each key. Every public AddData overload converts its input
 * to decimal and hands it to the private AddData, which either starts a new AverageValue with a
 * count of one or updates the existing one in place. Callers can check whether a key exists, read
 * its mean, copy all means into a plain dictionary, or clear everything.
 */
namespace CA.Core.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using CA.Core.Text;

    public class AverageDataCollector<T>
    {
        private readonly IDictionary<T, AverageValue> averageValues = new Dictionary<T, AverageValue>();

        private class AverageValue
        {
            public AverageValue(decimal value)
            {
                Value = value;
                NumberOfValues = 1;
            }

            public decimal Value { get; private set; }

            private int NumberOfValues { get; set; }

            public void Add(decimal value)
            {
                NumberOfValues++;
                // The mean is updated incrementally without storing a sum. For example, a mean of
                // 4 over one value, plus 10, gives a count of 2 and a value of 4 + (10 - 4) / 2 =
                // 7.
                Value += (value - Value) / NumberOfValues;
            }
        }

        public void AddData(T id, float value)
        {
            AddData(id, (decimal)value);
        }

        public void AddData(T id, ulong value)
        {
            AddData(id, (decimal)value);
        }

        public void AddData(T id, long value)
        {
            AddData(id, (decimal)value);
        }

        public bool HasValue(T id)
        {
            return averageValues.ContainsKey(id);
        }

        public decimal GetAverageValue(T id)
        {
            AverageValue averageValue;
            if (averageValues.TryGetValue(id, out averageValue))
            {
                return averageValue.Value;
            }

            // Unknown ids throw instead of returning zero, so call HasValue first when a key may
            // be absent.
            throw new ArgumentOutOfRangeException(Txt.I($"Id: {id} do not exist"));
        }

        public void ClearCollection()
        {
            averageValues.Clear();
        }

        public IDictionary<T, decimal> ToDictionary()
        {
            // Builds a new dictionary, so later changes to the collector do not affect the
            // returned one.
            var dictionary = new Dictionary<T, decimal>();
            foreach (var item in averageValues)
            {
                dictionary.Add(item.Key, item.Value.Value);
            }

            return dictionary;
        }

        private void AddData(T id, decimal value)
        {
            AverageValue averageValue;
            if (averageValues.TryGetValue(id, out averageValue))
            {
                averageValue.Add(value);
            }
            else
            {
                averageValues.Add(id, new AverageValue(value));
            }
        }
    }
}
