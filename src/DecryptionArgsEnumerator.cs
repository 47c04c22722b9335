/*
 * Enumerates the values of a DecryptionArgs by key: the constructor copies the first GetCount keys
 * into a local list, and Current looks each value up by the key at the current position.
 */
using System.Collections;
using System.Collections.Generic;

namespace galnerix.Bioseal
{
    internal class DecryptionArgsEnumerator : IEnumerator
    {
        DecryptionArgs list_;
        List<string> keys_;
        int count_;
        int position_ = -1;

        public DecryptionArgsEnumerator(DecryptionArgs list)
        {
            list_ = list;
            count_ = list_.GetCount();
            keys_ = new List<string>();
            // Keys is disposed right after copying, so later lookups use only the copied strings.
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
