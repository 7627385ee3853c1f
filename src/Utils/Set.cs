/*
 * List-backed collection that skips duplicates by checking Contains, so Add takes linear time and
 * insertion order is kept. GetEnumerator lets foreach work directly on it.
 */
using System;
using System.Collections.Generic;

namespace PrisaZo.Utils
{
    public class Set<K>
    {
        private List<K> mContents = new List<K>();

        public Set()
        {

        }

        public void Add(K iObject)
        {
            if (!mContents.Contains(iObject))
            {
                mContents.Add(iObject);
            }
        }

        public List<K>.Enumerator GetEnumerator()
        {
            return mContents.GetEnumerator();
        }

        public void Clear()
        {
            mContents.Clear();
        }
    }
}
