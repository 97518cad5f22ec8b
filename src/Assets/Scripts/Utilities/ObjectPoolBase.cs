using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityGameEngine.Utilities
{
    /// <summary>
    /// Base class for a pool of reusable objects.
    /// Derived classes decide how a new object is created when none is available.
    /// </summary>
    public abstract class ObjectPoolBase<T>
    {
        ConstructorInfo constructor;

        /// <summary>
        /// This method is called when an object is created that isn't in the pool
        /// </summary>
        protected abstract T CreateNewObject();

        public ObjectPoolBase(Type newType = null)
        {
            if(newType != null)
            {
                constructor = newType.GetConstructor(Type.EmptyTypes);
            }
        }

        /// <summary>
        /// The number of objects that are (or were) controlled by this Pool.
        /// </summary>
        public int ObjectsCreated
        {
            get;
            internal set;
        }

        /// <summary>
        /// Returns the number of objects that are currently controlled by this pool that are also not available for use.
        /// </summary>
        public int InUse
        {
            get;
            internal set;
        }

        /// <summary>
        /// Returns the number of objects that are currently controlled by this pool that are available for use.
        /// </summary>
        public int Available
        {
            get
            {
                // E.g. 5 objects created with 3 handed out gives 2 available.
                return ObjectsCreated - InUse;
            }
            
        }


        Queue<T> availableQueue = new Queue<T>();
        /// <summary>
        /// The set decides what is available. The queue can hold stale entries left by
        /// RemoveAvailable(T), and these are skipped on dequeue.
        /// </summary>
        HashSet<T> availableObjects = new HashSet<T>();


        /// <summary>
        /// Returns an object from the pool, however is the object isn't available to be returned from the pool it creates
        /// and returns a new object to the caller.
        /// </summary>
        public T GetNextObject()
        {
            // Counted before either branch, so InUse covers both reused and new objects.
            InUse++;
            T item = default(T);
            if(availableObjects.Count > 0)
            {
                item = availableQueue.Dequeue();
                // Discards stale queue entries. Every object in the set still has a queue entry,
                // so the loop ends.
                while(availableObjects.Remove(item) == false)
                {
                    item = availableQueue.Dequeue();
                }
            }
            else
            {
                ObjectsCreated++;
                item = CreateNewObject();
            }
            return item;
        }




        /// <summary>
        /// Returns an object back to the pool to be reused.
        /// *NOTE* There is no way to check to ensure that the object is no longer in use by the caller.
        /// </summary>
        public void ReturnObject(T obj)
        {
            // Returning an object already in the pool is ignored, so InUse drops only once per
            // object.
            if(availableObjects.Contains(obj) == false)
            {
                InUse--;
                availableObjects.Add(obj);
                availableQueue.Enqueue(obj);
            }
        }

        /// <summary>
        /// Returns an object back to the pool to be reused if it is the same type
        /// of object that the pool is holding.
        /// *NOTE* There is no way to check to ensure that the object is no longer in use by the caller.
        /// </summary>
        public void ReturnObject(object obj)
        {
            // Objects that are not a T are ignored without error.
            if(obj is T && availableObjects.Contains((T)obj) == false)
            {
                InUse--;
                availableObjects.Add((T)obj);
                availableQueue.Enqueue((T)obj);
            }
        }


        /// <summary>
        /// Returns the number of objects that have been removed from the pool.
        /// </summary>
        public int AvailableObjectsRemoved
        {
            get;
            private set;
        }


        /// <summary>
        /// Removes an object from the pool and returns it.
        /// </summary>
        public T RemoveAvailable()
        {
            if(availableObjects.Count > 0)
            {
                T item = availableQueue.Dequeue();
                while(availableObjects.Remove(item) == false)
                {
                    item = availableQueue.Dequeue();
                }
                // The object leaves pool control. ObjectsCreated drops and InUse is unchanged, so
                // Available falls by one.
                ObjectsCreated--;
                AvailableObjectsRemoved++;
                return item;
            }
            // With nothing available, returns default(T), which is null for reference types.
            return default(T);
        }

        /// <summary>
        /// Removes a specific object from the pool.
        /// </summary>
        public void RemoveAvailable(T obj)
        {
            if(availableObjects.Contains(obj))
            {
                // Only the set is updated. The object's queue entry stays behind and is skipped
                // later by the dequeue loops.
                availableObjects.Remove(obj);
                ObjectsCreated--;
                AvailableObjectsRemoved++;
            }
        }
    }
}
