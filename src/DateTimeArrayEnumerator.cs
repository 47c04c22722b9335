/*
 * Walks a DateTimeArray by index for foreach, using the element count read once at construction.
 */
using System.Collections;

namespace galnerix.Bioseal
{
    internal class DateTimeArrayEnumerator : IEnumerator
    {
        DateTimeArray list_;
        int count_;
        /// <summary>
        /// Starts before the first element, so Current is only meaningful after MoveNext has
        /// returned true.
        /// </summary>
        int position_ = -1;

        public DateTimeArrayEnumerator(DateTimeArray list)
        {
            list_ = list;
            count_ = list_.GetCount();
        }

        public object Current
        {
            get
            {
                return list_.Get(position_);
            }
        }

        public bool MoveNext()
        {
            position_++;
            return position_ < count_;
        }

        public void Reset()
        {
            position_ = -1;
        }
    }
}
