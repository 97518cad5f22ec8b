using System;

namespace UnityGameEngine.Utilities
{
    /// <summary>
    /// A generic implementation of ObjectPoolBase.
    /// </summary>
    /// <typeparam name="T">The type stored in this object pool</typeparam>
    public class ObjectPool<T> : ObjectPoolBase<T> where T : new()
    {
        /// <summary>
        /// Passing null keeps the base from looking up a constructor. New objects come from new
        /// T().
        /// </summary>
        public ObjectPool() : base(null)
        {
        }

        protected override T CreateNewObject()
        {
            return new T();
        }
    }

    public class ObjectPoolBaseType<T> : ObjectPoolBase<T>
    {
        private System.Reflection.ConstructorInfo constructor;
        public ObjectPoolBaseType(System.Type type) : base() 
        {
            // The type needs a public parameterless constructor and must be assignable to T.
            // Otherwise Invoke or the cast fails at creation time.
            constructor = type.GetConstructor(Type.EmptyTypes);
        }
        protected override T CreateNewObject()
        {
            return (T)constructor.Invoke(null);
        }
    }

    /// <summary>
    /// This implementation of the ObjectPool allows for objects that do not have a 
    /// default constructor.  Arguments are passed in to find a constructor that has
    /// a matching signature.  Arguments are only used when a new object is created.
    /// 
    /// *NOTE*: The constructor is found once and subsequent calls to GetNextObject(...)
    ///         will ignore any arguments that are passed in.
    /// 
    /// </summary>
    /// <typeparam name="T">The type of object stored in this ObjectPool</typeparam>
    /// <typeparam name="TConstructArg1">The type of the first argument passed to the constructor</typeparam>
    public class ObjectPool<T, TConstructArg1> : ObjectPoolWithConstructorInternal<T>
    {
        public ObjectPool() : base(new Type[] { typeof(TConstructArg1) })
        {
        }

        public ObjectPool(Type objectType) : base(objectType, new Type[] { typeof(TConstructArg1) })
        {
        }

        /// <summary>
        /// Arguments are used only when nothing is available to reuse. A reused object keeps the
        /// values it was built with.
        /// </summary>
        public T GetNextObject(TConstructArg1 arg1)
        {
            if(HasAvailableObject)
            {
                return base.GetObjectIfAvailable();
            }
            // The argument order must match the order of the Type array passed to the base
            // constructor.
            return GetNewObject(new object[] { arg1 });
        }
    }
    /// <summary>
    /// A 2 parameter constructor version of the ObjectPool
    /// </summary>
    /// <typeparam name="T">The type stored in this object pool</typeparam>
    /// <typeparam name="TConstructArg1">The type of the first argument passed to the constructor</typeparam>
    /// <typeparam name="TConstructArg2">The type of the second argument passed to the constructor</typeparam>
    public class ObjectPool<T, TConstructArg1, TConstructArg2> : ObjectPoolWithConstructorInternal<T>
    {
        public ObjectPool() : base(new Type[] { typeof(TConstructArg1), typeof(TConstructArg2) })
        {
        }

        public ObjectPool(Type objectType) : base(objectType, new Type[] { typeof(TConstructArg1), typeof(TConstructArg2) })
        {
        }

        public T GetNextObject(TConstructArg1 arg1, TConstructArg2 arg2)
        {
            if(HasAvailableObject)
            {
                return base.GetObjectIfAvailable();
            }
            // Same order as the Type array: arg1, then arg2.
            return GetNewObject(new object[] { arg1, arg2 });
        }
    }

    /// <summary>
    /// A 3 parameter constructor version of the ObjectPool
    /// </summary>
    /// <typeparam name="T">The type stored in this object pool</typeparam>
    /// <typeparam name="TConstructArg1">The type of the first argument passed to the constructor</typeparam>
    /// <typeparam name="TConstructArg2">The type of the second argument passed to the constructor</typeparam>
    /// <typeparam name="TConstructArg3">The type of the third argument passed to the constructor</typeparam>
    public class ObjectPool<T, TConstructArg1, TConstructArg2, TConstructArg3> : ObjectPoolWithConstructorInternal<T>
    {
        public ObjectPool() : base(new Type[] { typeof(TConstructArg1), typeof(TConstructArg2), typeof(TConstructArg3) })
        {
        }

        public ObjectPool(Type objectType) : base(objectType, new Type[] { typeof(TConstructArg1), typeof(TConstructArg2), typeof(TConstructArg3) })
        {
        }

        public T GetNextObject(TConstructArg1 arg1, TConstructArg2 arg2, TConstructArg3 arg3)
        {
            if(HasAvailableObject)
            {
                return base.GetObjectIfAvailable();
            }
            // Same order as the Type array: arg1, arg2, then arg3.
            return GetNewObject(new object[] { arg1, arg2, arg3 });
        }
    }
}
