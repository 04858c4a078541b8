/*
 * Applies a tree of DifferenceTreeNode changes to .NET values by reflection, either updating an
 * existing value in place or building a new one from nothing. Each target type gets one Updater,
 * which sorts the type into a scheme once and is kept in a static cache, so nested members reuse
 * the same instances. UpdateOrParse sends each node to a scheme method, and that method calls back
 * into child updaters for elements, members or dynamic properties. Any failure below is wrapped
 * once into an UpdaterException that carries the failing node.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using com.fenbenix.td.utils;
namespace com.fenbenix.objectmodel
{
	public class Updater
	{
		/// <summary>
		/// Strategies for turning node data into a value; GetSheme picks one, and the order of its
		/// checks decides which applies when a type fits several.
		/// </summary>
		private enum UpdateSchemes
		{
			Object,
			Convert,
			Enum,
			Array,
			List,
			Dynamic,
			Updatable,
			LevelSL,
			SecureInt,
			SecureFloat,
			String
		}
		/// <summary>
		/// One updater per type, shared by every caller; entries are never removed.
		/// </summary>
		private static Dictionary<Type, Updater> _cache = new Dictionary<Type, Updater>();
		private System.Type _targetType;
		/// <summary>
		/// Element type for the Array and List schemes only.
		/// </summary>
		private System.Type _elementType;
		private Updater.UpdateSchemes _scheme;
		/// <summary>
		/// Maps a child node name to the updater for that member; filled only for the Dynamic and
		/// Object schemes.
		/// </summary>
		private Dictionary<string, Updater> _propertyUpdaters;
		/// <summary>
		/// Object scheme only: maps a child name to the property or field that receives its value.
		/// </summary>
		private Dictionary<string, MemberInfo> _memberInfoDict;
		private Updater(System.Type targetType)
		{
			this._targetType = targetType;
			// Registering before member updaters are built means a type whose members refer back
			// to it finds this instance in the cache instead of constructing itself again without
			// end.
			Updater._cache[targetType] = this;
			this._scheme = this.GetSheme(targetType);
			switch (this._scheme)
			{
			case Updater.UpdateSchemes.Dynamic:
			{
				this._propertyUpdaters = new Dictionary<string, Updater>();
				System.Reflection.PropertyInfo[] properties = this._targetType.GetProperties();
				if (properties.Length > 0)
				{
					for (int i = 0; i < properties.Length; i++)
					{
						System.Reflection.PropertyInfo propInfo = properties[i];
						// Only the first UpdatePropertyAttribute counts, properties without one
						// are not registered, and a name registered twice makes Add throw.
						object[] customAttributes = propInfo.GetCustomAttributes(typeof(UpdatePropertyAttribute), true);
						int j = 0;
						while (j < customAttributes.Length)
						{
							UpdatePropertyAttribute updatePropertyAttribute = (UpdatePropertyAttribute)customAttributes[j];
							this._propertyUpdaters.Add((!string.IsNullOrEmpty(updatePropertyAttribute.PropertyName)) ? updatePropertyAttribute.PropertyName : propInfo.Name, Updater.GetUpdater((updatePropertyAttribute.PropertyType != null) ? updatePropertyAttribute.PropertyType : propInfo.PropertyType));
							break;
						}
					}
				}
				// Class-level hide attributes add dynamic properties from the attribute's name and
				// type alone.
				object[] hideAttributes = this._targetType.GetCustomAttributes(typeof(UpdateHidePropertyAttribute), true);
				for (int i = 0; i < hideAttributes.Length; i++)
				{
					UpdateHidePropertyAttribute updateHidePropertyAttribute = (UpdateHidePropertyAttribute)hideAttributes[i];
					this._propertyUpdaters.Add(updateHidePropertyAttribute.PropertyName, Updater.GetUpdater(updateHidePropertyAttribute.PropertyType));
				}
				break;
			}
			case Updater.UpdateSchemes.Array:
				this._elementType = this._targetType.GetElementType();
				break;
			case Updater.UpdateSchemes.List:
				if (this._targetType.IsGenericType)
				{
					// List<T> yields T; a non-generic IList falls back to object elements.
					this._elementType = this._targetType.GetGenericArguments()[0];
				}
				else
				{
					this._elementType = typeof(object);
				}
				break;
			case Updater.UpdateSchemes.Object:
			{
				this._propertyUpdaters = new Dictionary<string, Updater>();
				this._memberInfoDict = new Dictionary<string, MemberInfo>();
				System.Reflection.PropertyInfo[] properties = this._targetType.GetProperties();
				for (int i = 0; i < properties.Length; i++)
				{
					System.Reflection.PropertyInfo propInfo = properties[i];
					// Properties without a public setter are skipped because they cannot be
					// assigned.
					if (propInfo.GetSetMethod() != null)
					{
						if (propInfo.IsDefined(typeof(UpdatePropertyAttribute), true))
						{
							UpdatePropertyAttribute updatePropertyAttribute = propInfo.GetCustomAttributes(typeof(UpdatePropertyAttribute), true)[0] as UpdatePropertyAttribute;
							// The attribute may rename the node key and override the type used to
							// parse the value.
							this._memberInfoDict.Add((!string.IsNullOrEmpty(updatePropertyAttribute.PropertyName)) ? updatePropertyAttribute.PropertyName : propInfo.Name, propInfo);
							this._propertyUpdaters.Add((!string.IsNullOrEmpty(updatePropertyAttribute.PropertyName)) ? updatePropertyAttribute.PropertyName : propInfo.Name, Updater.GetUpdater((updatePropertyAttribute.PropertyType != null) ? updatePropertyAttribute.PropertyType : propInfo.PropertyType));
						}
						else
						{
							this._memberInfoDict.Add(propInfo.Name, propInfo);
							this._propertyUpdaters.Add(propInfo.Name, Updater.GetUpdater(propInfo.PropertyType));
						}
					}
				}
				// Every public field is mapped by its own name; a field and a property sharing a
				// key would make Add throw.
				System.Reflection.FieldInfo[] fields = this._targetType.GetFields();
				for (int i = 0; i < fields.Length; i++)
				{
					System.Reflection.FieldInfo field = fields[i];
					this._memberInfoDict.Add(field.Name, field);
					this._propertyUpdaters.Add(field.Name, Updater.GetUpdater(field.FieldType));
				}
				break;
			}
			}
		}
		/// <summary>
		/// Returns the cached updater for the type, creating it on the first request.
		/// </summary>
		public static Updater GetUpdater(System.Type forType)
		{
			Updater updater;
			if (!Updater._cache.TryGetValue(forType, out updater))
			{
				updater = new Updater(forType);
				Updater._cache[forType] = updater;
			}
			return updater;
		}
		public static T Update<T>(DifferenceTreeNode node, T oldValue)
		{
			return (T)Updater.GetUpdater(typeof(T)).UpdateOrParse(node, oldValue);
		}
		public static T Parse<T>(DifferenceTreeNode node)
		{
			// Parse is Update with no previous value, so every level is built fresh.
			return (T)Updater.GetUpdater(typeof(T)).UpdateOrParse(node, null);
		}
		private Updater GetPropertyUpdater(string propertyName)
		{
			Updater result;
			// Unknown names fall back to the string updater, so the raw node data is stored as
			// text.
			if (!this._propertyUpdaters.TryGetValue(propertyName, out result))
			{
				result = Updater.GetUpdater(typeof(string));
			}
			return result;
		}
		private Updater.UpdateSchemes GetSheme(System.Type targetType)
		{
			// Order matters: arrays also implement IList, and enums and strings have type codes
			// other than Object, so each must be caught before the Convert and List tests.
			if (targetType.IsArray)
			{
				return Updater.UpdateSchemes.Array;
			}
			if (targetType.IsEnum)
			{
				return Updater.UpdateSchemes.Enum;
			}
			if (object.ReferenceEquals(typeof(string), targetType))
			{
				return Updater.UpdateSchemes.String;
			}
			if (object.ReferenceEquals(typeof(SecureInt32), targetType))
			{
				return Updater.UpdateSchemes.SecureInt;
			}
			if (object.ReferenceEquals(typeof(SecureFloat), targetType))
			{
				return Updater.UpdateSchemes.SecureFloat;
			}
			if (typeof(IUpdatable).IsAssignableFrom(targetType))
			{
				return Updater.UpdateSchemes.Updatable;
			}
			if (typeof(com.fenbenix.td.level.LevelSL).IsAssignableFrom(targetType))
			{
				return Updater.UpdateSchemes.LevelSL;
			}
			if (typeof(IDynamicProperties).IsAssignableFrom(targetType))
			{
				return Updater.UpdateSchemes.Dynamic;
			}
			// Nullable<T> is judged by T; for example, int? gives TypeCode.Int32 and so the
			// Convert scheme, while classes and plain structs give Object.
			TypeCode typeCode = System.Type.GetTypeCode(Nullable.GetUnderlyingType(targetType) ?? targetType);
			if (typeCode != TypeCode.Empty && typeCode != TypeCode.Object)
			{
				return Updater.UpdateSchemes.Convert;
			}
			if (typeof(System.Collections.IList).IsAssignableFrom(this._targetType))
			{
				return Updater.UpdateSchemes.List;
			}
			return Updater.UpdateSchemes.Object;
		}
		public object UpdateOrParse(DifferenceTreeNode node, object oldValue)
		{
			object result;
			try
			{
				// Remove yields the type's default: a new zeroed instance for value types and null
				// for references.
				if (node.Action == NodeActions.Remove)
				{
					if (this._targetType.IsValueType)
					{
						result = System.Activator.CreateInstance(this._targetType);
						return result;
					}
					result = null;
					return result;
				}
				else
				{
					switch (this._scheme)
					{
					case Updater.UpdateSchemes.String:
						result = this.UpdateString(node, oldValue);
						return result;
					case Updater.UpdateSchemes.Convert:
						result = this.UpdateChangeTypes(node, oldValue);
						return result;
					case Updater.UpdateSchemes.Updatable:
						result = this.UpdateByInterface(node, oldValue);
						return result;
					case Updater.UpdateSchemes.LevelSL:
						result = com.fenbenix.td.level.LevelSL.Parse(node);
						return result;
					case Updater.UpdateSchemes.Array:
						result = this.UpdateArray(node, oldValue);
						return result;
					case Updater.UpdateSchemes.List:
						result = this.UpdateList(node, oldValue);
						return result;
					case Updater.UpdateSchemes.Dynamic:
						result = this.UpdateDynamic(node, oldValue);
						return result;
					case Updater.UpdateSchemes.Enum:
						result = this.UpdateEnum(node, oldValue);
						return result;
					case Updater.UpdateSchemes.SecureInt:
						result = this.UpdateSecureInt(node, oldValue);
						return result;
					case Updater.UpdateSchemes.SecureFloat:
						result = this.UpdateSecureFloat(node, oldValue);
						return result;
					}
					// Reached only by the Object scheme, the one value not handled by the switch.
					result = this.UpdateObject(node, oldValue);
				}
			}
			catch (System.Exception innerException)
			{
				// Failures already wrapped at deeper nodes pass through unchanged, so the message
				// names the innermost node.
				if (innerException is UpdaterException)
				{
					throw innerException;
				}
				throw new UpdaterException(node, innerException);
			}
			return result;
		}
		private object UpdateString(DifferenceTreeNode node, object oldValue)
		{
			return node.Data;
		}
		private object UpdateChangeTypes(DifferenceTreeNode node, object oldValue)
		{
			// A failed conversion is logged and the previous value is kept; with no previous value
			// the result is null.
			object result = oldValue;
			try
			{
				// For example, the data "12" for an int? target converts through the underlying
				// Int32 to 12.
				result = System.Convert.ChangeType(node.Data, Nullable.GetUnderlyingType(this._targetType) ?? this._targetType);
			}
			catch (System.Exception ex)
			{
				Logger.LogError(ex.Message);
			}
			return result;
		}
		private object UpdateSecureInt(DifferenceTreeNode node, object oldValue)
		{
			// Unlike the Convert scheme, bad numeric text throws here and becomes an
			// UpdaterException.
			return new SecureInt32(int.Parse(node.Data));
		}
		private object UpdateSecureFloat(DifferenceTreeNode node, object oldValue)
		{
			return new SecureFloat(float.Parse(node.Data));
		}
		private object UpdateByInterface(DifferenceTreeNode node, object oldValue)
		{
			object obj;
			// A new instance needs a parameterless constructor; an existing instance updates
			// itself from the node.
			if (oldValue == null)
			{
				obj = System.Activator.CreateInstance(this._targetType);
			}
			else
			{
				obj = oldValue;
			}
			(obj as IUpdatable).UpdateFrom(node);
			return obj;
		}
		private object UpdateArray(DifferenceTreeNode node, object oldValue)
		{
			Updater updater = Updater.GetUpdater(this._elementType);
			// The old array is ignored: a new array sized to the child count is built, and each
			// element is parsed without a previous value, so zero children give an empty array.
			Array array = Array.CreateInstance(this._elementType, node.ChildCount);
			if (node.ChildCount > 0)
			{
				for (int i = 0; i < node.ChildCount; i++)
				{
					array.SetValue(updater.UpdateOrParse(node.Children[i], null), i);
				}
			}
			return array;
		}
		private object UpdateList(DifferenceTreeNode node, object oldValue)
		{
			Updater updater = Updater.GetUpdater(this._elementType);
			System.Collections.IList iList;
			if (oldValue == null)
			{
				iList = (System.Activator.CreateInstance(this._targetType) as System.Collections.IList);
			}
			else
			{
				iList = (oldValue as System.Collections.IList);
			}
			// An existing list instance is kept but emptied, so holders of that reference see the
			// new contents; old elements are never merged.
			iList.Clear();
			if (node.ChildCount > 0)
			{
				for (int i = 0; i < node.ChildCount; i++)
				{
					iList.Add(updater.UpdateOrParse(node.Children[i], null));
				}
			}
			return iList;
		}
		private object UpdateDynamic(DifferenceTreeNode node, object oldValue)
		{
			bool isNew = oldValue == null;
			IDynamicProperties dynamicProperties = (!isNew) ? (oldValue as IDynamicProperties) : (System.Activator.CreateInstance(this._targetType) as IDynamicProperties);
			// Set, or a brand new object, replaces all properties; other actions merge, changing
			// only the named children.
			if (node.Action == NodeActions.Set || isNew)
			{
				dynamicProperties.ClearProperties();
				if (node.ChildCount > 0)
				{
					foreach (DifferenceTreeNode child in node.Children)
					{
						dynamicProperties.Set(child.Name, this.GetPropertyUpdater(child.Name).UpdateOrParse(child, null));
					}
				}
			}
			else
			{
				if (node.ChildCount > 0)
				{
					foreach (DifferenceTreeNode child in node.Children)
					{
						// Passing the current value lets nested values update in place rather than
						// be rebuilt.
						dynamicProperties.Set(child.Name, this.GetPropertyUpdater(child.Name).UpdateOrParse(child, dynamicProperties.Get(child.Name, null)));
					}
				}
			}
			return dynamicProperties;
		}
		private object UpdateEnum(DifferenceTreeNode node, object oldValue)
		{
			// Case-insensitive, and numeric text is also accepted.
			return System.Enum.Parse(this._targetType, node.Data, true);
		}
		private object UpdateObject(DifferenceTreeNode node, object oldValue)
		{
			// Set discards the old object and starts from a new instance; otherwise members are
			// written onto oldValue itself.
			bool fromScratch = oldValue == null || node.Action == NodeActions.Set;
			object obj = (!fromScratch) ? oldValue : System.Activator.CreateInstance(this._targetType);
			if (node.ChildCount > 0)
			{
				if (fromScratch)
				{
					foreach (DifferenceTreeNode child in node.Children)
					{
						MemberInfo memberInfo;
						// Children with no matching member are silently ignored.
						if (this._memberInfoDict.TryGetValue(child.Name, out memberInfo))
						{
							if (memberInfo is System.Reflection.PropertyInfo)
							{
								System.Reflection.PropertyInfo propertyInfo = memberInfo as System.Reflection.PropertyInfo;
								propertyInfo.SetValue(obj, this.GetPropertyUpdater(child.Name).UpdateOrParse(child, null), null);
							}
							else
							{
								System.Reflection.FieldInfo fieldInfo = memberInfo as System.Reflection.FieldInfo;
								fieldInfo.SetValue(obj, this.GetPropertyUpdater(child.Name).UpdateOrParse(child, null));
							}
						}
					}
				}
				else
				{
					foreach (DifferenceTreeNode child in node.Children)
					{
						MemberInfo memberInfo;
						if (this._memberInfoDict.TryGetValue(child.Name, out memberInfo))
						{
							if (memberInfo is System.Reflection.PropertyInfo)
							{
								System.Reflection.PropertyInfo propertyInfo = memberInfo as System.Reflection.PropertyInfo;
								// Passing the current member value lets nested objects and lists
								// be reused instead of rebuilt.
								propertyInfo.SetValue(obj, this.GetPropertyUpdater(child.Name).UpdateOrParse(child, propertyInfo.GetValue(obj, null)), null);
							}
							else
							{
								System.Reflection.FieldInfo fieldInfo = memberInfo as System.Reflection.FieldInfo;
								fieldInfo.SetValue(obj, this.GetPropertyUpdater(child.Name).UpdateOrParse(child, fieldInfo.GetValue(obj)));
							}
						}
					}
				}
			}
			return obj;
		}
	}
}
