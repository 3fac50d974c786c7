// Stand-in for the macOS frameworks that the binding files import and do not call: empty namespaces,
// compiled into each project that imports them, so that their using directives compile.
namespace CloudKit { }
namespace CoreAnimation { }
namespace CoreData { }
namespace CoreFoundation { }
namespace CoreGraphics { }
namespace CoreImage { }
namespace CoreLocation { }
namespace CoreMedia { }
namespace CoreText { }
namespace CoreVideo { }
namespace CryptoTokenKit { }
namespace ModelIO { }
namespace SceneKit { }
namespace SpriteKit { }
namespace SystemConfiguration { }
namespace UniformTypeIdentifiers { }
namespace Vision { }
namespace WebKit { }
