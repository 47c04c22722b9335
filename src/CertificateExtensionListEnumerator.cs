using System.Collections;


namespace galnerix.Bioseal
{
    /// <summary>
    /// Custom enumerator code to make foreach work for CertificateExtensionList instances.
    /// </summary>
    internal class CertificateExtensionListEnumerator : IEnumerator
    {
        /// <summary>
        /// Reference to the list itself.
        /// </summary>
        private CertificateExtensionList list_;

        /// <summary>
        /// Total count of the stuff in the list.
        /// </summary>
        private int count_;

        /// <summary>
        /// Current position in the list referenced by this enumerator.
        /// -1 means the enumerator starts from the beginning of the list.
        /// </summary>
        private int position_ = -1;


        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="list">Reference to the actual list wrapper to be enumerated</param>
        public CertificateExtensionListEnumerator(CertificateExtensionList list)
        {
            // The list is held, not copied, so items are read from it on each access to Current.
            list_ = list;
            // The count is read once here, so items added to or removed from the list after
            // construction are not seen by this enumerator.
            count_ = list_.GetCount(); // cache it now
        }


        /// <summary>
        /// Returns the currently referenced item in the enumerated list.
        /// </summary>
        public object Current
        {
            // Before the first MoveNext the position is -1, and after the end it equals the count;
            // Current passes either value straight to Get.
            get { return list_.Get(position_); }
        }

        /// <summary>
        /// Tries to move the current position to the next item of the list. 
        /// </summary>
        /// <returns>True when the current position is still valid after the 
        /// move, false otherwise.</returns>
        public bool MoveNext()
        {
            position_++;
            // After the last item the position keeps growing on each further call, so this stays
            // false until Reset.
            return position_ < count_;
        }

        /// <summary>
        /// Resets the list position to the beginning of the list.
        /// </summary>
        public void Reset()
        {
            position_ = -1;
        }
    }
}
