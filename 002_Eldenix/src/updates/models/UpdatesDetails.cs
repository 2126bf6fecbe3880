/*
 * Holds one update announcement (version number and name, download URL, change log) in read-only
 * fields, built either directly or from an XML document.
 */
using System;
using System.Xml;

namespace Eldenix.updates.models
{
    public class UpdatesDetails
    {
        public readonly int versionCode;
        public readonly string versionName;
        public readonly string downloadUrl;
        public readonly string changelog;

        public UpdatesDetails(int _versionCode, string _versionName, string _downloadUrl, string _changelog)
        {
            versionCode = _versionCode;
            versionName = _versionName;
            downloadUrl = _downloadUrl;
            changelog = _changelog;
        }
        
        /// <summary>
        /// Takes the text of the first element with each tag name, searched anywhere in the
        /// document. A missing tag, or a versionCode that is not an integer, makes this throw
        /// instead of returning partial details.
        /// </summary>
        public static UpdatesDetails fromXML(XmlDocument _document)
        {
            int versionCode = Int32.Parse(_document.GetElementsByTagName("versionCode")[0].InnerText);
            string versionName = _document.GetElementsByTagName("versionName")[0].InnerText;
            string downloadUrl = _document.GetElementsByTagName("downloadUrl")[0].InnerText;
            string changelog = _document.GetElementsByTagName("changelog")[0].InnerText;
            
            return new UpdatesDetails(versionCode, versionName, downloadUrl, changelog);
        }
    }
}
