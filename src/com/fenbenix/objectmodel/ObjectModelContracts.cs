/*
 * Contracts for an object model: named dynamic properties with typed and untyped reads that take a
 * default, change notice through PropertiesChanged, updates from a DifferenceTreeNode, value
 * enumeration, and text written into a StringBuilder at a nesting level. NodeActions names update,
 * remove and set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace com.fenbenix.objectmodel
{
	public delegate void PropertiesChangedEventHandler(object sender, PropertiesChangedEventArgs e);

	public enum NodeActions
	{
		/// <summary>
		/// Update is 0, the default value of the enum, so an unassigned field of this type reads as
		/// Update.
		/// </summary>
		Update = 0,
		Remove = 1,
		Set = 2,
	}

	public interface IDynamicProperties
	{
		TResult Get<TResult>(string propertyName, TResult defaultResult);

		object Get(string propertyName, object defaultResult);

		void Set(string propertyName, object newValue);

		IEnumerable<KeyValuePair<string, object>> GetProperties();

		void ClearProperties();
	}

	public interface INotifyPropertiesChanged
	{
		event PropertiesChangedEventHandler PropertiesChanged;
	}

	public interface IUpdatable
	{
		void UpdateFrom(DifferenceTreeNode node);
	}

	public interface IValueEnumerable
	{
		IEnumerable GetValueEnumerable();
	}

	public interface IWriteString
	{
		void WriteString(StringBuilder sb, int level);
	}
}
