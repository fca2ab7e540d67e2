/*
 * Keeps a process-wide registry of automations that holds at most one instance per concrete
 * runtime type, and answers queries about which of them are running. Each read or write of the
 * dictionary happens inside a lock on the dictionary itself. The running-state queries first take
 * a snapshot through All and then check IsRunning outside the lock, so their answers can already
 * be stale when returned. Registration works either from a ready instance or from a type that is
 * checked, constructed through its public parameterless constructor and then passed to the
 * instance overload.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Shark.Components;
using Shark.Utilities;

namespace Shark
{
    [GUISupport("Framework Manager", "Automation Manager", "Manages automations and provides information about automations")]
    public static class Automations
    {
        #region Private Fields
        
        /// <summary>
        /// Keyed by the instance's exact runtime type from GetType(), not by any base type or
        /// interface. This object is also the lock that guards every access to it.
        /// </summary>
        private static Dictionary<Type, IAutomation> RegisteredAutomation = new Dictionary<Type, IAutomation>();
        
        #endregion
        
        
        #region Properties
        
        /// <summary>
        /// Returns an array of all registered automations.
        /// </summary>
        public static IAutomation[] All
        {
            get
            {
                // Copying the values into a new array under the lock lets callers loop over the
                // result without holding the lock. It also means later registrations do not change
                // an array that was already returned.
                lock (RegisteredAutomation)
                {
                    IAutomation[] array = new IAutomation[RegisteredAutomation.Count];
                    RegisteredAutomation.Values.CopyTo(array, 0);
                    return array;
                }
            }
        }
        
        
        /// <summary>
        /// Returns an array of running automations.
        /// </summary>
        public static IAutomation[] RunningAutomations
        {
            get
            {
                // Works on the snapshot from All, so an automation registered during the loop is
                // not counted. IsRunning is read without the registry lock.
                IAutomation[] all = All;
                List<IAutomation> running = new List<IAutomation>();
                for (int i = 0; i < all.Length; i++)
                    if (all[i].IsRunning) running.Add(all[i]);
                return running.ToArray();
            }
        }
        
        
        /// <summary>
        /// Returns true if there is at least one automation is running.
        /// </summary>
        public static bool HasRunningAutomation
        {
            get
            {
                IAutomation[] all = All;
                
                // Stops at the first running automation rather than scanning the whole snapshot.
                for (int i = 0; i < all.Length; i++)
                    if (all[i].IsRunning) return true;
                
                return false;
            }
        }
        
        
        /// <summary>
        /// Gets number of currently running automations.
        /// </summary>
        [GUISupport("Information", "Number of running automation", "Number of currently running automations")]
        public static int RunningAutomationCount
        {
            get
            {
                IAutomation[] all = All;
                int sum = 0;
                
                for (int i = 0; i < all.Length; i++)
                    if (all[i].IsRunning) sum++;
                
                return sum;
            }
        }
        
        #endregion
        
        
        #region Methods
        
        /// <summary>
        /// Returns true if the given automation is registered (exactly that automation, not only its type.
        /// </summary>
        /// <param name="automation">The automation to be checked.</param>
        public static bool IsRegistered(IAutomation automation)
        {
            // A null argument is treated as not registered instead of causing a GetType() failure.
            if (automation == null) return false;
            
            IAutomation instance;
            
            lock (RegisteredAutomation)
            {
                // The lookup uses the argument's runtime type, so a second instance of an already
                // registered type finds the first instance here.
                if (!RegisteredAutomation.TryGetValue(automation.GetType(), out instance))
                    return false;
            }
            
            // Because the operands are interface-typed, this is a reference comparison. A
            // different object of the same type therefore gives false even though its type has an
            // entry.
            return instance == automation;
        }
        
        
        /// <summary>
        /// Returns true if the given worker is a registered automation.
        /// </summary>
        /// <param name="worker">The worker to be checked.</param>
        public static bool IsRegistered(Worker worker)
        {
            // A worker that does not implement IAutomation gives false, and so does null. Any
            // other worker is passed on to the IAutomation overload.
            if (worker == null || !(worker is IAutomation))
                return false;
            
            return IsRegistered(worker as IAutomation);
        }
        
        
        /// <summary>
        /// Returns an automation of a given type.
        /// </summary>
        public static T Get<T>() where T : IAutomation
        {
            lock (RegisteredAutomation)
            {
                // Only an exact key match counts. For example, if a type derived from T was
                // registered, Get<T>() does not find it and returns the default value.
                if (RegisteredAutomation.ContainsKey(typeof(T)))
                    return (T)RegisteredAutomation[typeof(T)];
            }
            
            return default(T);
        }
        
        
        /// <summary>
        /// Registers an automation.
        /// </summary>
        public static void Register(IAutomation automation)
        {
            // Putting all the work in a finally block keeps the registration from being cut short
            // by a thread abort once it has started.
            try {}
            finally
            {
                if (automation == null)
                {
                    Log.Write(typeof(Automations), LogType.ERROR, "Attempt to register null");
                }
                else
                {
                    lock (RegisteredAutomation)
                    {
                        Type automationType = automation.GetType();
                        // On a duplicate type the first instance stays registered and the new one
                        // is only logged. A caller can use IsRegistered afterwards to tell which
                        // case happened.
                        if (RegisteredAutomation.ContainsKey(automationType))
                        {
                            Log.Write(typeof(Automations), LogType.WARNING,
                                        "Duplicated registration",
                                        "Type: " + automationType.GetFriendlyName(),
                                        "Assembly: " + automationType.Assembly.GetFriendlyName());
                        }
                        else
                        {
                            RegisteredAutomation.Add(automationType, automation);
                            Log.Write(typeof(Automations), LogType.WARNING,
                                        "An automation is registered",
                                        "Type: " + automationType.GetFriendlyName(),
                                        "Assembly: " + automationType.Assembly.GetFriendlyName());
                        }
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Creates and registers an automation of the specific type.
        /// </summary>
        public static void Register(Type automationType)
        {
            try {}
            finally
            {
                // A null type is logged and ignored rather than thrown.
                if (automationType == null)
                {
                    Log.Write(typeof(Automations), LogType.ERROR, "Attempt to register null");
                }
                else
                {
                    IAutomation automation = null;

                    // If the type does not implement the interface IAutomation.
                    if (automationType.GetInterface("IAutomation", false) != typeof(IAutomation))
                    {
                        Log.Write(typeof(Automations), LogType.ERROR,
                                    "Attempt to register incompatible type",
                                    "Type: " + automationType.GetFriendlyName(),
                                    "Assembly: " + automationType.Assembly.GetFriendlyName(),
                                    "Issue: The type does not implement interface Shark.Components.IAutomation");
                    }
                    else
                    {
                        // If the type does not have a public parameterless constructor.
                        System.Reflection.ConstructorInfo constructor = automationType.GetConstructor(new Type[] { });
                        // GetConstructor with an empty type array finds only a public instance
                        // constructor that takes no parameters.
                        if (constructor == null)
                        {
                            Log.Write(typeof(Automations), LogType.ERROR,
                                        "Attempt to register incompatible type",
                                        "Type: " + automationType.GetFriendlyName(),
                                        "Assembly: " + automationType.Assembly.GetFriendlyName(),
                                        "Issue: The type does not have public parameterless constructor");
                        }
                        else
                        {
                            // Try creating an instance of the type and register.
                            try
                            {
                                // The cast cannot fail, because the interface check above has
                                // passed. The new instance goes through the instance overload, so
                                // it too is dropped with a warning if its type is already
                                // registered.
                                automation = (IAutomation)constructor.Invoke(new object[] { });
                                Register(automation);
                            }
                            catch (System.Reflection.TargetInvocationException e)
                            {
                                // Exceptions thrown inside the constructor arrive wrapped in
                                // TargetInvocationException, so the inner exception's message and
                                // stack trace are what get logged. Only this exception type is
                                // caught here; any other exception leaves the method.
                                Log.Write(typeof(Automations), LogType.ERROR,
                                            "Error detected",
                                            "Operation: construct an automation",
                                            "Type: " + automationType.GetFriendlyName(),
                                            "Assembly: " + automationType.Assembly.GetFriendlyName(),
                                            "Error: " + e.InnerException.Message, e.InnerException.StackTrace);
                            }
                        }
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Returns an instance of a registered automation of type T, or null of not found.
        /// </summary>
        /// <param name="T">The type wanted to be returned.</param>
        public static IAutomation Get(Type T)
        {
            lock (RegisteredAutomation)
            {
                // The key must match exactly, as in Get<T>. A null T makes the dictionary lookup
                // throw ArgumentNullException.
                if (RegisteredAutomation.ContainsKey(T))
                    return RegisteredAutomation[T];
            }
            
            return null;
        }
        #endregion
    }
}
