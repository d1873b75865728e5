// Namespaces the Source files import that hold nothing the migrator uses.
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.BlacklistItems { }
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Locations { }
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Data { }
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ActivityStats { }
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.InputDevices { }
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Tags { }
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Timeline { }
namespace ManicTime.Client.Win.Migrator.ExceptionHandling { }
namespace ManicTime.Settings { }
namespace Finkit.ManicTime.Shared.Database { }
namespace Finkit.ManicTime.Common.Extensions { }
namespace Shared.Logging { }
namespace Shared.Storage.Query { }
namespace Shared.Storage.Databases { }
namespace Shared.Storage.Sqlite.Extensions { }
