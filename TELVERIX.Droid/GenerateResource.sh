#!/usr/bin/env bash
# Makes Resource.designer.cs (the app's Resource class) from Resources/, as the Xamarin build does:
# Debian's aapt writes R.java for a copy of the resources with lower-cased file names, and each of
# its fields becomes a constant, layouts and drawables keeping the case of their file names.
# Usage: GenerateResource.sh OUTPUT_FOLDER
set -euo pipefail
cd "$(dirname "$0")"
out="$1"
rm -rf "$out/res" "$out/r"
mkdir -p "$out/r"
names=""
for file in Resources/*/*; do
    dir=$(basename "$(dirname "$file")")
    name=$(basename "$file")
    mkdir -p "$out/res/$dir"
    cp "$file" "$out/res/$dir/${name,,}"
    names="$names ${name%%.*}"
done
aapt package -m -J "$out/r" -M Properties/AndroidManifest.xml -S "$out/res" -I /usr/share/android-framework-res/framework-res.apk
awk -v names="$names" '
BEGIN {
    count = split(names, list, " ")
    for (i = 1; i <= count; i++) original[tolower(list[i])] = list[i]
    print "[assembly: Android.Runtime.ResourceDesignerAttribute(\"TELVERIX.Droid.Resource\", IsApplication = true)]"
    print "namespace TELVERIX.Droid\n{\n    public partial class Resource\n    {"
}
/public static final class/ {
    kind = $5
    printf "        public static class %s\n        {\n", toupper(substr(kind, 1, 1)) substr(kind, 2)
}
/public static final int / {
    split($5, field, "=")
    name = field[1]
    if ((kind == "layout" || kind == "drawable") && (name in original)) name = original[name]
    printf "            public const int %s = %s;\n", name, substr(field[2], 1, length(field[2]) - 1)
}
/^    }/ { print "        }" }
END { print "    }\n}" }
' "$(find "$out/r" -name R.java)" > "$out/Resource.designer.cs"
