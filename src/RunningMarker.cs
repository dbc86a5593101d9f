/*
 * Gets a handle to a machine-wide named mutex that marks a running installer, creating it with a
 * restricted access list if it does not exist. Open and create are retried to cover races with
 * other processes.
 */
using System;using System.IO;using System.Security.AccessControl;using System.Security.Principal;using System.Threading;
namespace FileSplitJoin{internal static class RunningMarker{internal const string GlobalName="Global\\FreeFileSplitJoin.8.Running";
 /// <summary>
 /// The access list drops inherited rules. It grants full control to the current user, SYSTEM and
 /// Administrators, and only Synchronize to other authenticated users. If creation is denied
 /// because another process made it first, it reopens. If it disappears in between, the loop
 /// retries, up to four attempts, then throws.
 /// </summary>
 internal static Mutex OpenGlobal(){for(int attempt=0;attempt<4;attempt++){try{return Mutex.OpenExisting(GlobalName,MutexRights.Synchronize);}catch(WaitHandleCannotBeOpenedException){var security=new MutexSecurity();security.SetAccessRuleProtection(true,false);security.AddAccessRule(new MutexAccessRule(WindowsIdentity.GetCurrent().User!,MutexRights.FullControl,AccessControlType.Allow));security.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid,null),MutexRights.FullControl,AccessControlType.Allow));security.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid,null),MutexRights.FullControl,AccessControlType.Allow));security.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid,null),MutexRights.Synchronize,AccessControlType.Allow));try{return new Mutex(false,GlobalName,out _,security);}catch(UnauthorizedAccessException){try{return Mutex.OpenExisting(GlobalName,MutexRights.Synchronize);}catch(WaitHandleCannotBeOpenedException){continue;}}}}throw new IOException("The installer running marker could not be opened safely. Close other copies and try again.");}}}
