/*
 * Marker that AddViewModels looks for to register a class as a singleton.
 */
namespace DriveV4.Core;

[AttributeUsage(AttributeTargets.Class)]
public class ViewModelAttribute : Attribute
{
}
