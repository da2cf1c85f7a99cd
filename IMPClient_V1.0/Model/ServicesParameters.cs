/*
 * Two data shapes. ServicesParametersInput describes one form parameter with bilingual labels and
 * a list of selectable values. ServicesParameters is a flat key/value record with label and value
 * text in two languages. No JSON attributes are applied, so Newtonsoft maps these properties by
 * their declared names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IMPClient.Model
{
    public class ServicesParametersInput
    {
        public string FormId { get; set; }
        public string ParameterID { get; set; }
        public string ParametertypeID { get; set; }
        public string ArabicLabel { get; set; }
        public string EngilshLabel { get; set; }
        public string ParameterKeyName { get; set; }
        public string HeaderArabicLabel { get; set; }
        public string HeaderEnglishLabel { get; set; }
        /// <summary>
        /// Null unless supplied; each entry pairs a value with its Arabic and English labels.
        /// </summary>
        public List<paramterValue> ParameterValues { get; set; }
        public string otherInputs { get; set; }
    }

    public class paramterValue
    {
        public string value { get; set; }
        public string ArabicLabel { get; set; }
        public string EnglishLabel { get; set; }
    }

    public class ServicesParameters
    {
        public string key { get; set; }
        public string Value { get; set; }
        public string LabelER { get; set; }
        public string LabelAr2 { get; set; }
        public string LabelEN { get; set; }
        public string ValueAr { get; set; }
        public string ValueEN { get; set; }
        public string Key2 { get; set; }

    }
}
