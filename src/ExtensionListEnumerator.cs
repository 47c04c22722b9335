/*
 * Enumerates the values held in an ExtensionList, copying its keys into a list at construction and
 * having Current look each value up through the key at the current position.
 */
using System.Collections;
using System.Collections.Generic;

namespace galnerix.Bioseal
{
    internal class ExtensionListEnumerator : IEnumerator
    {
        ExtensionList list_;
        List<string> keys_;
        int count_;
        /// <summary>
        /// Starts at -1 so the first MoveNext lands on index 0; Reset returns the position here.
        /// </summary>
        int position_ = -1;

        public ExtensionListEnumerator(ExtensionList list)
        {
            list_ = list;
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
