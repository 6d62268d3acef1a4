/*
 * Defines two constant category names, one for appearance and one for behaviour.
 */
namespace SuperFlatUI
{
    public static class PropertyCategory
    {
        public const string Appearance = "SuperFlatUI Appearance";
        public const string Behaviour = "SuperFlatUI Behaviour";
    }

}
