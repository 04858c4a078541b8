using System;
using System.Collections;
using System.Xml.Serialization;

namespace com.fenbenix.td.core.resources
{
	[Serializable]
	public class Resource {

		#region Public fields

		public bool isExternal;
		public string resourceName;
		public ResourceTypes resourceType;

		#endregion

		#region Public events

		/// <summary>
		/// Occurs when resource loaded.
		/// </summary>
		public event EventHandler ResourceLoaded;

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets resource data.
		/// </summary>
		public object ResourceData  { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is loading.
        /// </summary>
        public bool        IsLoading    { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this instance is loaded.
        /// </summary>
        public bool        IsLoaded     { get; protected set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="com.fenbenix.td.core.resources.Resource"/> class.
		/// </summary>
		public Resource() 
		{
			// The parameterless constructor is the one XmlSerializer and Unity serialization use,
			// so it sets no name and starts in the Unknown type.
			this.resourceType = ResourceTypes.Unknown;
			this.IsLoading = this.IsLoaded = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="com.fenbenix.td.core.resources.Resource"/> class.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="type">Type.</param>
		public Resource(string name, ResourceTypes type)
		{
			// Throws on a null name; an empty name leaves resourceName null.
			if (name.Length > 0){
				resourceName = name;
			}

			if (type < ResourceTypes.MAX){
				resourceType = type;
			} else {
				resourceType = ResourceTypes.Unknown;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Translates the Resource type to actual resource path
		/// </summary>
		/// <returns>The path.</returns>
		protected virtual string ResourcePath()
		{
			return "Assets/Resources/";
		}

		/// <summary>
		/// Translates the resource type to resource file extention
		/// </summary>
		/// <returns>The extention.</returns>
		protected virtual string ResourceExtention()
		{
			return string.Empty;
		}

		/// <summary>
		/// Loads the resource by the path in resource.resourcePath.
		/// </summary>
		public virtual bool LoadResource()
		{
			// The base version loads nothing, and IsLoading stays true and IsLoaded false after
			// the event is raised.
			IsLoading = true;

			if (ResourceLoaded != null) {
				ResourceLoaded(this, EventArgs.Empty);
			}

			return true;
		}


		/// <summary>
		/// Loads external resource
		/// </summary>
		/// <returns>The resource.</returns>
		/// <param name="url">URL.</param>
		public virtual IEnumerator ExternalLoadResource(string url)
		{
			utils.Logger.LogInfo("Loading external resource: " + url);

			IsLoading = true;

			if (ResourceLoaded != null)
			{
				ResourceLoaded(this, EventArgs.Empty);
			}

			yield break;
		}

		/// <summary>
		/// Lets subclasses raise the event, since a field-like event can only be invoked from the
		/// class that declares it.
		/// </summary>
		protected void RaiseResourceLoaded()
		{
			if (ResourceLoaded != null)
			{
				ResourceLoaded(this, EventArgs.Empty);
			}
		}

		#endregion

	}
}
