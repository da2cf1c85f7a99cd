/*
 * Menu entry data plus a grouping list that carries a heading and an icon. The list itself is the
 * item collection.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace IMPClient.Model
{
    public class MasterPageItem
    {
        public string Title { get; set; }

        public string IconSource { get; set; }

        public Type TargetType { get; set; }
        public string ServiceKey { get; set; }
        public string key { get; set; }
        public string key2 { get; set; }


    }

    public class MasterPageItemList : List<MasterPageItem>
    {

        public string Heading { get; set; }
        /// <summary>
        /// Returns this same instance, so adding through it changes the group directly.
        /// </summary>
        public List<MasterPageItem> MasterPageItems
        {

            get
            {
                return this;
            }
        }
        public string IconSource { get; set; }



    }

}
