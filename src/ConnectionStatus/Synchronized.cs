/*
 * Guards one value of type T with a private lock that every get and set takes.
 */
namespace CA.Core.ConnectionStatus
{
    internal class Synchronized<T>
    {
        private T valueField;
        private readonly object syncRoot = new object();

        public Synchronized()
        {
            valueField = default(T);
        }

        public Synchronized(T valueField)
        {
            this.valueField = valueField;
        }

        public T Value
        {
            get
            {
				lock (syncRoot)
                {
                    return valueField;
                }
            }
            set
            {
				// A get followed by a set takes the lock twice, so a read-modify-write through
				// Value is not atomic.
				lock (syncRoot)
                {
                    valueField = value;
                }
            }
		}
	}
}
