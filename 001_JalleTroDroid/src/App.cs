/*
 * Sets Instance, sends every NLog level to a file in the personal folder and migrates the database
 * before any screen runs. UsuarioId, Token and Roles live only in memory, while the Ultimo* values
 * and ServidorURL pass through Get and Set. Each of those calls opens its own UnitOfWork on the
 * Parameter table, so every read or write of those properties is a database access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Runtime;
using JalleTro.Library;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;
using Servidor = JalleTro.Library.Enum.ServidorURL;

namespace JalleTro.Droid
{
    /// <summary>
    /// The application object: holds the logged-in session and keeps the values that must outlive
    /// the process (last login, chosen server) in the Parameter table.
    /// </summary>
    [Application]
    public class App : Application, IParameterService
    {
        /// <summary>
        /// Never null: the Roles setter turns null into an empty list, so Contains checks on it can
        /// run without a null check.
        /// </summary>
        private List<string> _roles = new List<string>();

        public App(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public static App Instance { get; private set; }

        #region Session

        /// <summary>
        /// 0 while nobody is logged in.
        /// </summary>
        public int UsuarioId { get; set; }

        public string Token { get; set; }

        public List<string> Roles
        {
            get { return _roles; }
            set { _roles = value ?? new List<string>(); }
        }

        public string UltimoLogin
        {
            get { return Get(nameof(UltimoLogin)); }
            set { Set(nameof(UltimoLogin), value); }
        }

        /// <summary>
        /// The password's hash (SecurityHelper.GerarHash), never the password itself.
        /// </summary>
        public string UltimaSenha
        {
            get { return Get(nameof(UltimaSenha)); }
            set { Set(nameof(UltimaSenha), value); }
        }

        public int UltimoUsuarioId
        {
            // A stored value that is missing or not a number reads as 0.
            get { return int.TryParse(Get(nameof(UltimoUsuarioId)), out var id) ? id : 0; }
            set { Set(nameof(UltimoUsuarioId), value.ToString()); }
        }

        public string UltimoToken
        {
            get { return Get(nameof(UltimoToken)); }
            set { Set(nameof(UltimoToken), value); }
        }

        #endregion Session

        #region Server

        /// <summary>
        /// Both start as Nenhum's values and change only in the ServidorURL setter, so after a
        /// restart they show Nenhum until the URL is set again.
        /// </summary>
        public string ServidorOperadora { get; private set; } = Servidor.Nenhum.Label;

        public string ServidorAmbiente { get; private set; } = Servidor.Nenhum.Ambiente;

        /// <summary>
        /// The insurer's server. It is stored as the "ServidorURL" parameter, which the sync reads
        /// before "SERVERURL"; an empty value (Nenhuma) leaves "SERVERURL" in force.
        /// </summary>
        public string ServidorURL
        {
            // A missing parameter reads as "" rather than null.
            get { return Get("ServidorURL") ?? ""; }
            set
            {
                // A URL not in Operadoras takes Nenhum's label and environment, yet is still
                // stored as given.
                var servidor = Servidor.Operadoras.FirstOrDefault(x => x.Value == value) ?? Servidor.Nenhum;
                ServidorOperadora = servidor.Label;
                ServidorAmbiente = servidor.Ambiente;
                Set("ServidorURL", value ?? "");
            }
        }

        #endregion Server

        public override void OnCreate()
        {
            base.OnCreate();
            // Instance is set first, since other code reaches the application through it.
            Instance = this;

            var config = new NLog.Config.LoggingConfiguration();
            var logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "AuditoriaConcorrente.log");
            config.AddRuleForAllLevels(new NLog.Targets.FileTarget("file") { FileName = logFile });
            NLog.LogManager.Configuration = config;

            // The database is migrated at startup, before any screen reads from it.
            new UnitOfWork().MigrateDatabase();
        }

        public string GetUuid(Context context)
        {
            // The device's ANDROID_ID, which login sends to the server with the credentials.
            return Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId);
        }

        #region IParameterService

        public string Get(string key)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                // A missing key returns null.
                return unitOfWork.ParameterRepo.GetById(x => x.Key == key)?.Value;
            }
        }

        public void Set(string key, string value)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                // Inserts the key when it is absent and otherwise updates it, so each key has at
                // most one row written through here.
                var parameter = unitOfWork.ParameterRepo.GetById(x => x.Key == key);
                if (parameter == null)
                {
                    parameter = new Parameter { Key = key };
                    unitOfWork.ParameterRepo.Add(parameter);
                }
                parameter.Value = value;
                unitOfWork.SaveChanges();
            }
        }

        public void DeleteAll()
        {
            using (var unitOfWork = new UnitOfWork())
            {
                // This removes every parameter, including the last-login values and the chosen
                // server.
                unitOfWork.ParameterRepo.DeleteRange(unitOfWork.ParameterRepo.Get());
                unitOfWork.SaveChanges();
            }
        }

        #endregion IParameterService
    }
}
