/*
 * An ID with two texts. Str gives Type when Settings.Lang is "en" and TypeAr otherwise, and it is
 * skipped by JSON serialization.
 */
using Newtonsoft.Json;
using MyCar.Helpers;
using System;

namespace MyCar.Models
{
    public class TypeModel
    {
        public string ID { get; set; }
        public string Type { get; set; }
        public string TypeAr { get; set; }

        [JsonIgnore]
        public string Str
        {
            get { 
                
             return (Settings.Lang=="en"  )?Type:TypeAr; }
        }
    }
}
