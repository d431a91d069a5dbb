/*
 * Contracts for a key-value preferences system: IKeyValueStorage offers typed get and set with
 * save and revert, IKeyPairProvider appends and reads pairs over the stream an IStreamWrapper
 * supplies, and IPrefsData wraps one stored value.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using GARNOVO;
using UnityEngine;

using IEnumerator = System.Collections.IEnumerator;
using Action = System.Action;

namespace GARNOVO
{
	public interface IKeyPairProvider
	{
		void		Initialize	(IStreamWrapper stream);
		void		End			();
		void		Clear		();
		void		Flush		();
		void		Append		(string key, object value);
		void		Replace		(object data);
		U			GetDataForKey<U>(string key, U defaultValue);
	}


	public interface IKeyValueStorage
	{
		void		Initialize	();
		void		OnApplicationExit();
		void		SetValue<T>	(string keyID, T value);
		/// <summary>
		/// An omitted defaultValue is default(T): null for reference types, zero or false for value
		/// types.
		/// </summary>
		T			GetValue<T>	(string keyID, T defaultValue = default(T));
		void		DeleteKey	(string keyID);
		void		ClearKey	(string keyID);
		void		DeleteAllKeys();
		void		ClearAllKeys();
		void		SavePrefs	(Action callOnEnd = null);
		void		RevertKey	(string keyID);
		void		RevertAllKeys();
	}

	/// <summary>
	/// Inheriting ISerializable requires implementers to supply GetObjectData.
	/// </summary>
	public interface IPrefsData : ISerializable {
		object		value {get; set;}
	}

	public interface IStreamWrapper
	{
		System.IO.Stream GetStream();
		System.IO.Stream Reopen();
		void			Dispose();
		void			Flush();
	}


	public interface NestedPrefabProxyInterface
	{
		void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject);
	}
}
