// Namespaces imported by Maze.cs. They hold no types.
namespace Welnonia
{
}

namespace WelnoniaUtils
{
}

namespace Constants
{
}
