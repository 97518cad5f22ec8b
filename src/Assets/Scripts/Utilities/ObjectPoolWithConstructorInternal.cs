/*
 * Pools instances of T that are built through a constructor found by reflection from a given type
 * and parameter list. The constructor checks the type and signature once and caches the
 * ConstructorInfo. Subclasses then call GetObjectIfAvailable to reuse a returned object, or
 * GetNewObject to build a new one with matching arguments. Returned objects wait in a FIFO queue
 * paired with a set. The set decides what is really available, and the queue may hold stale
 * entries that retrieval skips.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Linq;

namespace UnityGameEngine.Utilities {
	public class ObjectPoolWithConstructorInternal<T> {
		Queue<T> availableQueue = new Queue<T>();
		/// <summary>
		/// Membership set for the queue: it makes duplicate checks in ReturnObject fast, and it
		/// stays authoritative when RemoveAvailable(T) drops an object without touching the queue.
		/// </summary>
		HashSet<T> availableObjects = new HashSet<T>();
		Type objectType;

		ConstructorInfo constructor;
		int numConstructorArgs;

		public ObjectPoolWithConstructorInternal(Type objectType, params Type[] constructorParams) {
			this.objectType = objectType;
			var constructorInfo = objectType.GetConstructor(constructorParams);

			// On either failure the constructor returns early and leaves constructor null, so
			// GetNewObject later returns default(T) instead of invoking anything.
			if (!typeof(T).IsAssignableFrom(objectType)) {
				Debug.LogError("Can't create an ObjectPool<" + typeof(T).Name + "> with a constructor from " + objectType.Name);
				return;
			}

			if (constructorInfo == null) {
				string constructorString = "Can't construct an ObjectPool<" + objectType.Name + "> with constructor params (";
				constructorString += string.Join(", ", constructorParams.Select(t => t.Name).ToArray());
				constructorString += "): No such constructor exists!";
				Debug.LogError(constructorString);
				return;
			}

			constructor = constructorInfo;
			numConstructorArgs = constructorParams.Length;
		}
		public ObjectPoolWithConstructorInternal(params Type[] constructorParams) : this(typeof(T), constructorParams) { }

		public int ObjectsCreated { get; internal set; }
		public int InUse { get; internal set; }
		public int Available {
			get {
				// Objects created but not handed out: for example, 5 created with 3 in use gives
				// 2.
				return ObjectsCreated - InUse;
			}
		}
		protected bool HasAvailableObject {
			get {
				return availableObjects.Count > 0;
			}
		}


		/// <summary>
		/// The queue is FIFO, so the object that was returned longest ago comes back first.
		/// </summary>
		protected T GetObjectIfAvailable() {
			InUse++;
			if (availableObjects.Count > 0) {
				var val = availableQueue.Dequeue();
				// Queue entries whose object was already taken out of the set by
				// RemoveAvailable(T) are thrown away here until one still in the set turns up.
				// Every object in the set has at least one queue entry, so a non-empty set
				// guarantees one is found.
				while (!availableObjects.Remove(val)) {
					// was somehow removed..
					val = availableQueue.Dequeue();
				}
				return val;
			}

			return default(T);
		}

		protected T GetNewObject(params object[] constructorArgs) {
			ObjectsCreated++;
			InUse++;

			// Make new object
			if (constructorArgs.Length != numConstructorArgs) {
				Debug.LogError("ObjectPool<" + objectType.Name + ">: not enough arguments provided!");
				return default(T);
			}

			bool success = true;
			object obj = null;

			// construct object
			if(constructor == null) {
				return default(T);
			}
			try {
				obj = constructor.Invoke(constructorArgs);
				if (!(obj is T)) {
					success = false;
				}
			}
			catch (Exception) {
				success = false;
			}

			if (!success) {
				Debug.LogError("ObjectPool<" + objectType.Name + ">: Incorrect constructor parameters passsed!");
				return default(T);
			}

			return (T)obj;
		}

		public void ReturnObject(T obj) {
			// Returning an object that is already in the available set is ignored, so a double
			// return neither queues it twice nor lowers InUse twice.
			if (!availableObjects.Contains(obj)) {
				availableQueue.Enqueue(obj);
				availableObjects.Add(obj);
				InUse--;
			}
		}

		public int AvailableObjectsRemoved { get; private set; }
		public T RemoveAvailable() {
			if (availableObjects.Count > 0) {
				var val = availableQueue.Dequeue();
				while (!availableObjects.Remove(val)) {
					// was somehow removed..
					val = availableQueue.Dequeue();
				}
				// Removed objects leave the pool entirely, so they come off ObjectsCreated rather
				// than InUse.
				ObjectsCreated--;
				AvailableObjectsRemoved++;
				return val;
			}

			return default(T);
		}
		public void RemoveAvailable(T obj) {
			if(availableObjects.Contains(obj)) {
				// Only the set is updated; the object's queue entry stays behind and the dequeue
				// loops skip it later.
				availableObjects.Remove(obj);
				ObjectsCreated--;
				AvailableObjectsRemoved++;
			}
		}
	}
}
