using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using Funq;
using ServiceStack;
using ServiceStack.Auth;
using ServiceStack.Configuration;
using ServiceStack.Data;
using ServiceStack.OrmLite;

namespace Solnerel.WebServiceHost.Utils
{
	/// <summary>
	/// The user store behind the web API's authentication: the UserAuth table of the SQLite file
	/// /rw/web/usersauth.db. A unit with no account holds the default admin, whose only right is to
	/// create the first actual admin (CreateFirstAdminUserRequest), after which it is deleted.
	/// </summary>
	public static class UserDatabase
	{
		public const string DefaultAdminUserName = "defaultAdmin";
		public const string DefaultAdminRole = "DefaultAdmin";
		public const string DefaultAdminPassword = "DEFAULT_ADMIN_PASSWORD_PLACEHOLDER";

		public static string DatabasePath { get; set; } = "/rw/web/usersauth.db";

		public static Container Container { get; private set; }

		public static void InitDatabase(List<IPlugin> plugins, Container container)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
			var dbFactory = new OrmLiteConnectionFactory(DatabasePath, SqliteDialect.Provider);
			var authRepository = new OrmLiteAuthRepository(dbFactory);
			authRepository.InitSchema();

			container.Register<IDbConnectionFactory>(dbFactory);
			container.Register<IUserAuthRepository>(authRepository);
			plugins.Add(new AuthFeature(() => new AuthUserSession(), new IAuthProvider[] { new BasicAuthProvider() }));
			Container = container;
		}

		/// <summary>
		/// Creates the default admin when the store holds no account at all.
		/// </summary>
		public static void CreateDefaultAdminIfNeeded()
		{
			using (IDbConnection db = Container.Resolve<IDbConnectionFactory>().OpenDbConnection())
			{
				if (db.Select<UserAuth>().Count > 0)
				{
					return;
				}
			}
			var defaultAdmin = new UserAuth { UserName = DefaultAdminUserName, Roles = new List<string> { DefaultAdminRole } };
			Container.Resolve<IUserAuthRepository>().CreateUserAuth(defaultAdmin, DefaultAdminPassword);
		}

		public static bool IsDefaultAdminPresent()
		{
			using (IDbConnection db = Container?.TryResolve<IDbConnectionFactory>()?.OpenDbConnection())
			{
				return db != null && db.Select<UserAuth>(u => u.UserName == DefaultAdminUserName).Count > 0;
			}
		}

		/// <summary>
		/// Accounts stored before every account got the "User" role (UserAccountService.AddUser)
		/// receive it, so they keep their access; the default admin is left as it is.
		/// </summary>
		public static void MigrateUsers()
		{
			var authRepository = Container.Resolve<IUserAuthRepository>();
			using (IDbConnection db = Container.Resolve<IDbConnectionFactory>().OpenDbConnection())
			{
				foreach (UserAuth user in db.Select<UserAuth>().Where(u => !u.Roles.Contains("User") && !u.Roles.Contains(DefaultAdminRole)))
				{
					user.Roles.Add("User");
					authRepository.SaveUserAuth(user);
				}
			}
		}
	}
}
