// Stand-in for the outside Telvonex.Remoting.Plugins.IDtoConverter: a plug-in that maps a type to the
// type sent over the wire (null when it does not handle the type) and converts values both ways.
using System;
using Telvonex.Remoting.Common;

namespace Telvonex.Remoting.Plugins
{
    public interface IDtoConverter
    {
        Type TryGetDtoType(Type originalType);

        object ToDto(object originalObject, Type originalType, DataContext context);

        object FromDto(object dtoObject, Type originalType, DataContext context);
    }
}
