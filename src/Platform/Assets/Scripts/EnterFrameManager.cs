/*
 * Runs per-frame callbacks keyed by an owner object, passing each one the frame's delta time from
 * Unity's Update. Add and Remove only stage changes in queues, and Update applies them before it
 * invokes anything. Because of this, callbacks can register or unregister others without changing
 * the dictionary while it is being enumerated. When OnException is set, each callback runs inside
 * a try block, and a throwing callback is reported without stopping the rest.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EnterFrameManager : MonoBehaviour {
	public Action<Exception> OnException;
	Dictionary<object, EnterFrameUpdate> enterFrameCallbacks = new Dictionary<object, EnterFrameUpdate>();
	Dictionary<object, EnterFrameUpdate> addQueue = new Dictionary<object, EnterFrameUpdate>();
	List<object> removeQueue = new List<object>();

	/// <summary>
	/// Calling Add right after Remove for a key that is still registered just cancels the pending
	/// removal and keeps the old callback. A key already waiting in addQueue keeps the callback it
	/// was first queued with.
	/// </summary>
	public void Add(object obj, EnterFrameUpdate func) {
		if (removeQueue.Contains(obj)) {
			removeQueue.Remove(obj);
			if (enterFrameCallbacks.ContainsKey(obj)) {
				return;
			}
		}
		if (!addQueue.ContainsKey(obj)) {
			addQueue.Add(obj, func);
		}
	}
	public void Remove(object obj) {
		if (addQueue.ContainsKey(obj)) {
			addQueue.Remove(obj);
		}
		else if (!removeQueue.Contains(obj)) {
			removeQueue.Add(obj);
		}
	}

	public int LastItemsUpdated;
	public float LastTimeUpdated;
	void Update() {
		float deltaTime = Time.deltaTime;

		// Process queue
		foreach (object key in removeQueue) {
			if (enterFrameCallbacks.ContainsKey(key)) {
				enterFrameCallbacks.Remove(key);
			}
		}
		removeQueue.Clear();
		foreach (var kp in addQueue) {
			if (!enterFrameCallbacks.ContainsKey(kp.Key)) {
				enterFrameCallbacks.Add(kp.Key, kp.Value);
			}
		}
		addQueue.Clear();

		LastItemsUpdated = 0;
		// LastItemsUpdated counts only callbacks that returned without throwing.
		foreach (KeyValuePair<object, EnterFrameUpdate> kp in enterFrameCallbacks) {

			if (OnException == null) {
				kp.Value(deltaTime);
				LastItemsUpdated++;
			}
			else {
				try {
					kp.Value(deltaTime);
					LastItemsUpdated++;
				}
				catch (Exception e) {
					OnException(e);
				}
			}

		}

		LastTimeUpdated = deltaTime;
	}
}
