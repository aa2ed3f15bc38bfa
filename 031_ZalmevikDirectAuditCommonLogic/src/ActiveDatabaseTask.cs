using System;
using System.Collections.Generic;
using Zalmevik.Garratia;
using Account = Zalmevik.DirectAudit.Common.Logic.Api.DB.Account;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// This is a class for tasks to do with Active Audit Store Database whether there is one or not.  
    /// As long as there is an active DB, the task performs some reactions.
    /// </summary>
    public class ActiveDatabaseTask
    {
        /// <summary>
        /// Construct
        /// </summary>
        public ActiveDatabaseTask(Installation install, AuditStore auditStore)
        {
            // m_install is stored here but none of the shown members read it.
            m_install = install;
            m_auditStore = auditStore;
        }

        /// <summary>
        /// Copies the Collector accounts from the Active Audit Store existing database into the given retention database.
        /// </summary>
        public void CopyCollectorAccounts(AuditStoreDatabase database)
        {
            List<Account> collectorAccountsToCopy = new List<Account>();
            // With no active database this method does nothing and copies no accounts.
            if (m_auditStore.HasActiveAuditStoreDatabase)
            {
                Log.Verbose("Copy Collector accounts from active database to this database");
                foreach (Account info in m_auditStore.ActiveDatabase.CollectorAccounts)
                {
                    collectorAccountsToCopy.Add(info);
                }

                // Accounts already in the target database are dropped from the list, as judged by
                // Account equality, so AddCollectorAccount is called only for missing ones.
                foreach (Account existing_account in database.CollectorAccounts)
                {
                    if (collectorAccountsToCopy.Contains(existing_account))
                    {
                        Log.Verbose("No need to copy Collector account '{0}'", existing_account.UserName);
                        collectorAccountsToCopy.Remove(existing_account);
                    }
                }

                // The first failure ends the loop, so accounts after it in the list are not added.
                foreach (Account info in collectorAccountsToCopy)
                {
                    try
                    {
                        Log.Verbose("Copy Collector account '{0}'", info.UserName);
                        database.AddCollectorAccount(info.UserName, info.IsWindowsAuthentication);
                    }
                    catch (DirectAuditException ex)
                    {
                        // Only a SQL login that fails with ObjectNotFoundException is rewrapped,
                        // so callers get the account name. Windows accounts and all other errors
                        // pass through unchanged.
                        if (info != null && !info.IsWindowsAuthentication && ex is ObjectNotFoundException)
                        {
                            throw new AddSqlAuthenticationAccountException(ex.Message, info.UserName);
                        }
                        // A bare throw keeps the original stack trace.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Changes the active database for the Audit Store to the given database.  The given database MUST be one of the
        /// databases associated with the Audit Store.
        /// </summary>
        public void ChangeActiveDatabase(AuditStoreDatabase database)
        {
            Log.Verbose("Change active database to database '{0}'", database.Name);
            m_auditStore.ChangeActiveDatabase(database);
        }

        #region Private Members

        private Installation m_install;
        private AuditStore m_auditStore;

        #endregion

        #region NestedClasses

        /// <summary>
        /// Exception class for failures to add a SQL authentication account with the correct password.
        /// </summary>
        public class AddSqlAuthenticationAccountException : DirectAuditException
        {
            public AddSqlAuthenticationAccountException(string message, string accountName) : base(message)
            {
                AccountName = accountName;
            }

            public string AccountName { get; protected set; }
        }

        #endregion

    }
}
