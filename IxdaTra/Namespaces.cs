// Namespaces the game files import but take no type from.
namespace DataContent { }
namespace IxdaTra.Core.Cfg { }
namespace IxdaTra.Core.Sys.File { }
namespace IxdaTra.Game.Cache { }
namespace IxdaTra.Game.Com { }
namespace IxdaTra.Game.Gfx { }
namespace IxdaTra.Game.Main { }
namespace IxdaTra.Game.Sys { }
namespace Trinity { }
