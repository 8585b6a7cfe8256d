/*
 * Serializable project data: sound bytes keyed by name, and six channels that each map a time
 * offset to a string key. The static isActive and isSaved flags are not data members, so they are
 * shared app-wide and are not stored with a project.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BeatBox
{
    [DataContract]
    public class Project
    {
        public static bool isActive = false;
        public static bool isSaved = false;

        [DataMember]
        public string Name;
        [DataMember]
        public Dictionary<string, byte[]> _memoryStreams = new Dictionary<string, byte[]>();
        [DataMember]
        public Dictionary<TimeSpan, string>[] _channels = new Dictionary<TimeSpan, string>[6];
        [DataMember]
        public TimeSpan _projectDuration = TimeSpan.Zero;

        public Project()
        {
            for (int c = 0; c < 6; c++)
            {
                _channels[c] = new Dictionary<TimeSpan, string>();
            }
            Name = string.Empty;
        }

        /// <summary>
        /// Empties the sounds and every channel's entries but keeps Name and _projectDuration
        /// unchanged.
        /// </summary>
        public void Clear()
        {
            _memoryStreams.Clear();
            for (int c = 0; c < 6; c++)
            {
                _channels[c].Clear();
            }
        }
    }
}
