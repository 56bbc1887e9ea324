/*
 * Stores event managers by type, so callers can fetch one instance by either its read type or its
 * write type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO
{
    public class EventManager : IEventManager
    {
	    /// <summary>
	    /// Maps typeof(TRead) to the object cast as TWrite and typeof(TWrite) to the original, so
	    /// both keys return the same instance. A duplicate key is only logged and then overwritten.
	    /// If the cast fails, nothing is stored.
	    /// </summary>
	    public void Register<TRead, TWrite>( TRead eventManager ) where TRead : class where TWrite : class
	    {
		    Type typeRead = typeof(TRead);
		    Type typeWrite = typeof(TWrite);
		    TWrite eventManagerWrite = eventManager as TWrite;
		    
		    if (_eventManagers.ContainsKey( typeRead ))
		    {
			    Debug.LogError( $"EventManager.PushManager: already contains {typeRead}" );
		    }
		    
		    if (_eventManagers.ContainsKey( typeWrite ))
		    {
			    Debug.LogError( $"EventManager.PushManager: already contains {typeWrite}" );
		    }
		    
		    if (eventManagerWrite == null)
		    {
			    Debug.LogError( "EventManager.Register: Error convert to read" );
			    return;
		    }
		    
		    _eventManagers[typeRead] = eventManagerWrite;
		    _eventManagers[typeWrite] = eventManager;
	    }


	    /// <summary>
	    /// Returns null and logs an error when the type is missing or the stored object is not a T.
	    /// </summary>
	    T IEventManager.Get<T>()
	    {
		    Type type = typeof(T);
		    T   result = default;
		    
		    if (_eventManagers.TryGetValue( type, out object find ))
		    {
			    result = find as T;
		    }
		    
		    if (result == null)
		    {
			    Debug.LogError( $"EventManager.Get<T>: not contains {type}" );
		    }
		    
		    return result;
	    }


	    private Dictionary<Type, object> _eventManagers = new Dictionary<Type, object>();
    }
}
