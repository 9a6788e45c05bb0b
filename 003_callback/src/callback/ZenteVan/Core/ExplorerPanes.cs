/*
 * Names a fixed set of Explorer pane GUIDs as public static fields. GetName maps a GUID back to
 * its field name by reflection and falls back to the GUID text.
 */
using System;
using System.Reflection;

#nullable enable

namespace callback.ZenteVan.Core
{
    public static class ExplorerPanes
    {
        public static readonly Guid
                   NavPane = new("cb316b22-25f7-42b8-8a09-540d23a43c2f"),
                   Commands = new("d9745868-ca5f-4a76-91cd-f5a129fbb076"),
                   Commands_Organize = new("72e81700-e3ec-4660-bf24-3c3b7b648806"),
                   Commands_View = new("21f7c32d-eeaa-439b-bb51-37b96fd6a943"),
                   DetailsPane = new("43abf98b-89b8-472d-b9ce-e69b8229f019"),
                   PreviewPane = new("893c63d1-45c8-4d17-be19-223be71be365"),
                   QueryPane = new("65bcde4f-4f07-4f27-83a7-1afca4df7ddd"),
                   AdvQueryPane = new("b4e9db8b-34ba-4c39-b5cc-16a1bd2c411c"),
                   StatusBar = new("65fe56ce-5cfe-4bc4-ad8a-7ae3fe7e8f7c"),
                   Ribbon = new("d27524a8-c9f2-4834-a106-df8889fd4f37");

        public static String GetName(Guid guid)
        {
            // Every call walks the public static fields again and the first field whose value
            // equals guid wins. An unlisted GUID returns guid.ToString(), the hyphenated 32-digit
            // form.
            foreach (var f in typeof(ExplorerPanes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (f.GetValue(f)!.Equals(guid))
                    return f.Name;
            }
            return guid.ToString();
        }

    }


}
