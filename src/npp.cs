// The editor's own native types, passed by pointer only.
namespace npp
{
    internal struct ShortcutKey { }
    internal struct IDocument { }
}
