/*
 * Holds an avatar's name, id, gender, last update time and the aspects that make it up.
 */
using System;
using System.Collections.Generic;

namespace Cyvanix.Cobitto
{
    public class Avatar
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public Gender Gender { get; set; }
        public DateTime LastUpdated { get; set; }

        
        public List<AvatarAspect> Aspects { get; set; }
    }
    
}
