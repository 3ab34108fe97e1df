using System.Collections.Generic;
using UnityEngine;

namespace Graph
{
    /// <summary>
    /// Keyframe track of Vector4 values. Keys must be added in ascending time order because lookup
    /// scans adjacent pairs in list order. CalculatePercentages must run after keys are added and
    /// before Update.
    /// </summary>
    [System.Serializable]
    public class CLinear
    {
        public class Key
        {
            public Vector4 m_Data;
            public double m_Time;
            /// <summary>
            /// Key time as a fraction of MaxTime, from 0 to 1.
            /// </summary>
            public double m_Percent;

            public Key()
            {

            }
        }

        public class KeyData
        {
            public int m_iID;
            public float m_Percentage;

            public KeyData()
            {

            }
        }

        public List<Key> m_pTable = new List<Key>();
        private KeyData m_KeyData = new KeyData();
        /// <summary>
        /// Update and CalculatePercentages divide by this, so at least one key with a positive time
        /// is needed before they run.
        /// </summary>
        private double m_MaxTime = 0f;
        private bool m_Loopable = true;
        private bool m_DeleteWhenFinished = true;
        private bool m_Delete = false;
        private double m_TimeThroughAnim = 0f;

        public List<Key> Table
        {
            get { return (m_pTable); }
        }

        public double MaxTime
        {
            get { return (m_MaxTime); }
        }

        public KeyData KeyDataPtr
        {
            get { return (m_KeyData); }
        }

        public bool Loopable
        {
            get { return (m_Loopable); }
            set { m_Loopable = value; }
        }

        public bool DeleteWhenFinished
        {
            get { return (m_DeleteWhenFinished); }
            set { m_DeleteWhenFinished = value; }
        }

        public bool Delete
        {
            get { return (m_Delete); }
        }

        public double TimeThroughAnim
        {
            get { return (m_TimeThroughAnim); }
            set { m_TimeThroughAnim = value; }
        }

        public void Add(Vector4 _value, double _time)
        {
            // create the new key
            Key pKey = new Key();

            // store the new data
            pKey.m_Data = _value;
            // MaxTime follows the largest time added, not the last one added.
            pKey.m_Time = _time;

            // add it to the list
            m_pTable.Add(pKey);

            // check to see if the key is greater than the max time
            if (_time >= m_MaxTime)
            {
                // store the new key
                m_MaxTime = _time;
            }
        }

        /// <summary>
        /// For keys at 0, 0.5 and 2, MaxTime is 2 and the percents are 0, 0.25 and 1. Rerun this
        /// after any Add, since MaxTime may change.
        /// </summary>
        public void CalculatePercentages()
        {
            // calculates a distribution ratio
            double ratio = (1.0f / m_MaxTime);

            // work out the percentages
            foreach (Key pKey in m_pTable)
            {
                // work out the percentage
                pKey.m_Percent = (pKey.m_Time * ratio);
            }
        }

        public void Update(float _time, ref Vector4 _value)
        {
            // calculate the continuous running time
            m_TimeThroughAnim += _time;

            // has this gone above the max time?
            if (m_TimeThroughAnim >= m_MaxTime)
            {
                // can we restart it?
                if (Loopable)
                {
                    // Looping drops any overshoot: with MaxTime 2, a time of 1.9 plus 0.3 restarts
                    // at 0, not 0.2.
                    m_TimeThroughAnim = 0.0f;
                }
                else
                {
                    // Clamping gives a percent of 1, so the last key is output. Delete is only a
                    // flag, and the owner does the removal.
                    m_TimeThroughAnim = m_MaxTime;

                    if (DeleteWhenFinished)
                    {
                        m_Delete = true;
                    }
                }
            }

            // calculate the percentage of the animation that has run
            double percent = ((1.0f / m_MaxTime) * m_TimeThroughAnim);

            // get the value at this percent
            GetValueAtPercent(percent, ref _value);
        }

        /// <summary>
        /// A percent of 0 or below outputs the first key and 1 or above the last. An empty table,
        /// or a percent no pair covers, leaves value unchanged.
        /// </summary>
        public void GetValueAtPercent(double percent, ref Vector4 value)
        {
            // has anything even been added?
            if (m_pTable.Count == 0)
            {
                return;
            }

            // is it below zero? if it is then return the first item
            if (percent <= 0.0f)
            {
                value = (m_pTable[0].m_Data);
                m_KeyData.m_iID = 0;

                return;
            }
            else if (percent >= 1.0f)
            {
                // return the last item
                value = (m_pTable[m_pTable.Count - 1].m_Data);
                m_KeyData.m_iID = m_pTable.Count - 1;

                return;
            }

            // if we havent gone out of range then iterate through the 
            // range until we find the two keys that are between the percentage
            Key first = null;
            Key second = null;

            // Stops one short of the end so that i + 1 stays in range.
            for (int i = 0; i < m_pTable.Count - 1; ++i)
            {
                // work out the current pair of keys
                first = m_pTable[i];
                second = m_pTable[i + 1];

                // is this the correct distance?
                if (percent >= first.m_Percent && percent <= second.m_Percent)
                {
                    // store the key data
                    m_KeyData.m_iID = i;

                    // calculate the final value
                    CalcFinalValue(ref percent, ref first, ref second, ref value);
                    break;
                }
            }
        }

        /// <summary>
        /// Rescales percent to the span between the two keys: for keys at 0.25 and 1, a percent of
        /// 0.625 gives 0.5. Mathf.Lerp clamps t to the range 0 to 1.
        /// </summary>
        private void CalcFinalValue(ref double percent, ref Key first, ref Key second, ref Vector4 value)
        {
            // figure out the total time difference between the two keys
            float diff = (float)(1.0f / (second.m_Percent - first.m_Percent));

            // work out the real percentage between the two
            float real = (float)((percent - first.m_Percent) * diff);

            // store this information
            m_KeyData.m_Percentage = real;

            // calculate the final output value
            value.x = Mathf.Lerp(first.m_Data.x, second.m_Data.x, real);
            value.y = Mathf.Lerp(first.m_Data.y, second.m_Data.y, real);
            value.z = Mathf.Lerp(first.m_Data.z, second.m_Data.z, real);
            value.w = Mathf.Lerp(first.m_Data.w, second.m_Data.w, real);
        }

        /// <summary>
        /// Index of the first key of the pair last used, or of the end key when percent is out of
        /// range.
        /// </summary>
        public int CurrentKeyID()
        {
            return (m_KeyData.m_iID);
        }

        /// <summary>
        /// Detects whether the linear has expired, or whether there
        /// are not key frames added to the linear
        /// </summary>
        public bool Finished()
        {
            if (Table.Count == 0)
            {
                return (true);
            }

            // For looping tracks Update resets the time, so once keys exist this only holds for
            // non-looping tracks.
            if (m_TimeThroughAnim >= m_MaxTime)
            {
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Clears out the linear
        /// </summary>
        public void Clear()
        {
            // Leaves Delete, Loopable and DeleteWhenFinished untouched, so a track already flagged
            // for deletion stays flagged.
            m_TimeThroughAnim = 0.0f;
            m_MaxTime = 0.0f;
            m_pTable.Clear();
        }
    }
}
