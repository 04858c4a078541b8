/*
 * Rebuilds six server-event buffs in the profile's Buffs (paidLevel1–3 and arenaLevel1–3) from the
 * event list of a ServerEventAction. Each buff key is the event name followed by
 * ProfileManager.LoginType, so each login type has its own entries. All six keys are removed
 * first, then each enabled event found in the list is added back with its cards, end time,
 * currency, price and progress bounds. Only the Buffs part is saved, and Buffs notifications are
 * locked for the whole update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class UpdateBuffsActionProcessor : IActionProcessor
    {
        public UpdateBuffsActionProcessor()
        {
        }

        public object Process(ServerAction action)
        {
            ServerEventAction serverEventAction = action as ServerEventAction;

            ReturnActionResult result = new ReturnActionResult { Type = ServerActionTypes.UpdateBuffs };
            if (serverEventAction != null)
            {

                // The lock is on the Buffs collection itself, not the whole profile, and the
                // finally block always releases it.
                ProfileManager.Instance.Profile.Buffs.LockNotification();
                try
                {

                     // Removing first means an event that is now missing or disabled loses its
                     // buff, and the Add calls below work with keys that are no longer present.
                     var buff = ProfileManager.Instance.Profile.Buffs ;
                    buff.Remove("paidLevel1" + ProfileManager.LoginType);
                    buff.Remove("paidLevel2" + ProfileManager.LoginType);
                    buff.Remove("paidLevel3" + ProfileManager.LoginType);
                    buff.Remove("arenaLevel1" + ProfileManager.LoginType);
                    buff.Remove("arenaLevel2" + ProfileManager.LoginType);
                    buff.Remove("arenaLevel3" + ProfileManager.LoginType);

                    // FirstOrDefault takes the first event with that name and ignores any later
                    // duplicates. A null Events list throws here and becomes error 666.
                    var serverEventStatus = serverEventAction.Events.FirstOrDefault(e=>e.name == "paidLevel1");
                    // An event that is present but not enabled is simply left removed. The key and
                    // the Buff's Name are the same string.
                    if (serverEventStatus != null && serverEventStatus.enabled)
                        buff.Add(serverEventStatus.name + ProfileManager.LoginType   , new Buff() 
                        { 
                            Name = serverEventStatus.name + ProfileManager.LoginType ,
                            Cards = serverEventStatus.item, 
                            EndTime = serverEventStatus.endTime , 
                            Currency = serverEventStatus.currency , 
                            Price = serverEventStatus.price,
                            MaxProgress = serverEventStatus.maxProgress, 
                            MinProgress = serverEventStatus.minProgress
                        });

                    // Same steps for the second paid level.
                    serverEventStatus = serverEventAction.Events.FirstOrDefault(e => e.name == "paidLevel2");
                    if (serverEventStatus != null && serverEventStatus.enabled)
                        buff.Add(serverEventStatus.name + ProfileManager.LoginType , new Buff() 
                        { 
                            Name = serverEventStatus.name + ProfileManager.LoginType, 
                            Cards = serverEventStatus.item, 
                            EndTime = serverEventStatus.endTime,
                            Currency = serverEventStatus.currency, 
                            Price = serverEventStatus.price,
                            MaxProgress = serverEventStatus.maxProgress, 
                            MinProgress = serverEventStatus.minProgress
                        });

                    // Same steps for the third paid level.
                    serverEventStatus = serverEventAction.Events.FirstOrDefault(e=>e.name == "paidLevel3");
                    if (serverEventStatus != null && serverEventStatus.enabled)
                        buff.Add(serverEventStatus.name + ProfileManager.LoginType, new Buff() 
                        {
                            Name = serverEventStatus.name + ProfileManager.LoginType,
                            Cards = serverEventStatus.item,
                            EndTime = serverEventStatus.endTime ,
                            Currency = serverEventStatus.currency , 
                            Price = serverEventStatus.price,
                            MaxProgress = serverEventStatus.maxProgress, 
                            MinProgress = serverEventStatus.minProgress
                        });

                    // Arena buffs follow the same pattern, starting with the first arena level.
                    serverEventStatus = serverEventAction.Events.FirstOrDefault(e => e.name == "arenaLevel1");
                    if (serverEventStatus != null && serverEventStatus.enabled)
                        buff.Add(serverEventStatus.name + ProfileManager.LoginType, new Buff()
                        {
                            Name = serverEventStatus.name + ProfileManager.LoginType,
                            Cards = serverEventStatus.item,
                            EndTime = serverEventStatus.endTime,
                            Currency = serverEventStatus.currency,
                            Price = serverEventStatus.price,
                            MaxProgress = serverEventStatus.maxProgress,
                            MinProgress = serverEventStatus.minProgress
                        });

                    // Same steps for the second arena level.
                    serverEventStatus = serverEventAction.Events.FirstOrDefault(e => e.name == "arenaLevel2");
                    if (serverEventStatus != null && serverEventStatus.enabled)
                        buff.Add(serverEventStatus.name + ProfileManager.LoginType, new Buff()
                        {
                            Name = serverEventStatus.name + ProfileManager.LoginType,
                            Cards = serverEventStatus.item,
                            EndTime = serverEventStatus.endTime,
                            Currency = serverEventStatus.currency,
                            Price = serverEventStatus.price,
                            MaxProgress = serverEventStatus.maxProgress,
                            MinProgress = serverEventStatus.minProgress
                        });

                    // Same steps for the third arena level.
                    serverEventStatus = serverEventAction.Events.FirstOrDefault(e => e.name == "arenaLevel3");
                    if (serverEventStatus != null && serverEventStatus.enabled)
                        buff.Add(serverEventStatus.name + ProfileManager.LoginType, new Buff()
                        {
                            Name = serverEventStatus.name + ProfileManager.LoginType,
                            Cards = serverEventStatus.item,
                            EndTime = serverEventStatus.endTime,
                            Currency = serverEventStatus.currency,
                            Price = serverEventStatus.price,
                            MaxProgress = serverEventStatus.maxProgress,
                            MinProgress = serverEventStatus.minProgress
                        });


                    // Only the Buffs part is saved. If an exception occurred earlier, the removals
                    // stay in memory without being saved.
                    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Buffs);

                }
                catch (Exception ex)
                {
                    // Any failure is reported as error 666 carrying the exception message.
                    result.Error = new ServerError { Id = 666, Message = ex.Message };
                }
                finally
                {
                    ProfileManager.Instance.Profile.Buffs.UnlockNotification(true);
                }
            }
            else
            {
                // Any action that is not a ServerEventAction is rejected with error 101.
                result.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
            }
            return result;
        }

        public ITask StartProcess( ServerAction action )
        {
            // Only Process is supported; the task-based path always throws.
            throw new NotSupportedException();
        }
    }
}
