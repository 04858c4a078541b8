using System;
using System.Collections;
using System.Xml;
using System.Text;
using System.IO;
using com.fenbenix.td.utils.xml;
using com.fenbenix.td.utils;
using System.Xml.Serialization;
using UnityEngine;

namespace com.fenbenix.td.core.resources
{
	public class ResourceXML<T> : Resource
	{
		#region Construction & destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="com.fenbenix.td.core.resources.ResourceXML"/> class.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="type">Type.</param>
		public ResourceXML(string name, ResourceTypes type)
			: base(name, type)
		{
		}

		#endregion

		#region Implementation overrides

		protected override string ResourcePath()
		{
			return "TextResources/XML/";
		}

		protected override string ResourceExtention()
		{
			return ".xml";
		}


		public override bool LoadResource()
		{
			IsLoading = true;

			// No extension is added, because Resources.Load takes paths without one.
			string file = ResourcePath() + resourceName;
			bool operationResult = false;

			// When the asset is missing the reader is null. DeserializeData then returns false and
			// leaves ResourceData untouched.
			using (XmlTextReader xmlReader = OpenXmlFileForRead(file))
			{
				operationResult = DeserializeData(xmlReader);
			}

			IsLoading = false;
			// These flags are set and the event is raised even when deserialisation returned
			// false, so the caller must check the return value.
			IsLoaded = true;

			RaiseResourceLoaded();

			return operationResult;
		}

		bool DeserializeData(XmlTextReader xmlReader)
		{
			Logger.LogInfo("Deserializing " + this.resourceName);

			T resource = default(T);

			XmlSerializer serializer = SerializeUtility.GetSerializer( typeof(T) );

			if (xmlReader != null)
			{
				resource = (T)serializer.Deserialize(xmlReader);
			}
			else
			{
				Logger.LogWarning("Nothin to deserialize");

				return false;
			}

			ResourceData = resource;

			return true;
		}

		/// <summary>
		/// Loads external resource
		/// </summary>
		/// <returns>The resource.</returns>
		/// <param name="url">URL.</param>
		public override IEnumerator ExternalLoadResource(string url)
		{
			IsLoading = true;
			// An empty base URL loads the bundled asset instead. For example, null loads
			// TextResources/XML/ plus resourceName.
			if (string.IsNullOrEmpty(url))
			{
				LoadResource();
			}
			else
			{
				// The base URL must end with its own separator, because the name is appended
				// directly.
				url += this.resourceName;

				Logger.LogInfo("Loading external resource: " + url);

				WWW loader = new WWW(url);
				try {
				// Suspends the coroutine until the download finishes.
				yield return loader;

				if (string.IsNullOrEmpty(loader.error)){
					string data = loader.text;
					using (XmlTextReader xmlReader = new XmlTextReader( new StringReader(data) ) ){
						xmlReader.XmlResolver = null;
						DeserializeData(xmlReader);
					}
					IsLoading = false;
					IsLoaded = true;
					RaiseResourceLoaded();
				} else {
					Logger.LogWarning("ExternalLoadResource (" + this.resourceName + "): " + loader.error);
					// On a download error the bundled copy is loaded, and that call raises the
					// load event itself.
					LoadResource();
				}
				} finally {
					loader.Dispose();
					// Runs after either branch, so IsLoading ends false even if deserialisation
					// throws.
					IsLoading = false;
				}
			}
			yield break;
		}

		#endregion


		#region Public methods

		/// <summary>
		/// Saves the resource.
		/// </summary>
		public void SaveResource()
		{
			XmlTextWriter xmlWriter = null;

			string file = this.ResourcePath() + this.resourceName + this.ResourceExtention();
			// The computed path is replaced by a fixed folder under Assets/Resources, with the
			// .xml extension appended.
			file = "Assets/Resources/TextResources/XML/" + this.resourceName + ".xml";

			xmlWriter = OpenXmlFileForWrite(file);
			xmlWriter.Formatting = System.Xml.Formatting.Indented;
			xmlWriter.Indentation = 4;

			XmlSerializer serializer = new XmlSerializer(typeof(T));

			Logger.LogInfo("Serializing resource file " + file);

			if (xmlWriter != null)
			{
				serializer.Serialize(xmlWriter, ResourceData);
			}
			else
			{
				Logger.LogInfo("can't serialize");
			}
			
			xmlWriter.Close();
		}
		
		#endregion
		
		#region Private methods

		/// <summary>
		/// Opens the xml for write.
		/// </summary>
		/// <returns>The xml for write.</returns>
		/// <param name="filename">Filename.</param>
		protected XmlTextWriter OpenXmlFileForWrite(string filename)
		{
			FileStream fs = new FileStream(filename, FileMode.Create);
			// Encoding.Unicode makes the writer emit UTF-16.
			return new XmlTextWriter(fs, Encoding.Unicode);
		}

		/// <summary>
		/// Opens the xml for read.
		/// </summary>
		/// <returns>The xml for read. null if file not found</returns>
		/// <param name="filename">Filename.</param>
		protected XmlTextReader OpenXmlFileForRead(string filename)
		{
			TextAsset asset = (TextAsset) Resources.Load(filename);
			
			if (asset != null)
			{
				// The BOM is stripped before parsing. The asset is unloaded right away because the
				// StringReader keeps its own copy of the text.
				StringReader reader = new StringReader(XMLMapLoader.GetTextWithoutBOM(asset));
				XmlTextReader textReader = new XmlTextReader(reader);
				// A null resolver stops the reader from fetching external entities or DTDs.
				textReader.XmlResolver = null;
				Resources.UnloadAsset(asset);
				asset = null;
				return textReader;
			}
			
			return null;
		}

		#endregion

		#region Private methods used for text scripts reconstruction

		/// <summary>
		/// Logs each node or attribute in the input that has no mapping in type T.
		/// </summary>
		private static void Serializer_UnknownNode(object sender, XmlNodeEventArgs e)
		{
			utils.Logger.LogInfo("Unknown Node: " +   e.Name + " entry:" + e.Text);
		}
		
		private static void Serializer_UnknownAttribute(object sender, System.Xml.Serialization.XmlAttributeEventArgs e)
		{	
			System.Xml.XmlAttribute attr = e.Attr;
			utils.Logger.LogInfo("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
		}
		
		#endregion
	}
}
