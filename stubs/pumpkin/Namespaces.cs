// Stand-in for the uniSWF Flash renderer: namespaces of uniSWF that the scripts import but use
// nothing from.
namespace pumpkin.utils { }
namespace pumpkin.geom { }
namespace pumpkin.ui { }
namespace pumpkin.filters { }
namespace pumpkin.external { }
namespace pumpkin.display.factories { }
