/*
 * Describes one avatar aspect: its identity, gender, a semantic label, linked models and the
 * settings applied to them.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace Cyvanix.Cobitto
{
    public class AvatarAspect
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public Gender Gender 
        { 
            get; set; 
        }
        public string Semantic { get; set; }
        public List<DocumentLink> Models { get; set; }
        public List<AvatarSetting> Settings { get; set; }

        /// <summary>
        /// Joins the name and semantic label; Name "A" and Semantic "B" give "A / B".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} / {1}", Name, Semantic);
        }
    }
}
