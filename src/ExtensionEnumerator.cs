/*
 * Yields each value of an Extension in key order: keys are copied once at construction, and
 * Current fetches the value stored under the key at the current position.
 */
using System.Collections;
using System.Collections.Generic;

namespace galnerix.Bioseal
{
    internal class ExtensionEnumerator : IEnumerator
    {
        Extension list_;
        List<string> keys_;
        int count_;
        int position_ = -1;

        public ExtensionEnumerator(Extension list)
        {
            list_ = list;
            // Count is fixed here: with three keys, MoveNext returns true three times, then false.
            count_ = list_.GetCount();
            keys_ = new List<string>();
            using (var keys = list_.Keys)
            {
                for (int i = 0; i < count_; i++)
                {
                    keys_.Add(keys.Get(i));
                }
            }
        }

        public object Current
        {
            get
            {
                return list_.Get(keys_[position_]);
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
