#!/bin/sh
# Makes the generated Resource class (Resource.g.cs) from Resources/ with aapt, as the Android build does:
# aapt takes the files (and references to them) under lower-case names; the C# names keep each file's own case.
# Needs Debian's aapt and android-framework-res (framework-res.apk stands in for android.jar's resources).
set -e
here=$(dirname "$0"); out=$1; res=$out/res; map=$out/names.sed
rm -rf "$res" "$out/gen"; mkdir -p "$res" "$out/gen"; : > "$map"
for f in "$here"/Resources/*/*; do
	d=$(basename "$(dirname "$f")"); n=$(basename "$f"); l=$(echo "$n" | tr A-Z a-z)
	mkdir -p "$res/$d"
	case "$n" in
		*.xml) sed 's/@\(drawable\|layout\|anim\)\/\([A-Za-z0-9_]*\)/@\1\/\L\2/g' "$f" > "$res/$d/$l" ;;
		*) cp "$f" "$res/$d/$l" ;;
	esac
	[ "$n" = "$l" ] || echo "s/ int ${l%%.*}=/ int ${n%%.*}=/" >> "$map"
done
aapt package -f -m -J "$out/gen" -M "$here/Properties/AndroidManifest.xml" -S "$res" -I /usr/share/android-framework-res/framework-res.apk
{ echo "namespace ZalteLin.Droid {"
  sed -f "$map" "$(find "$out/gen" -name R.java)" | sed -e '/^package /d' \
	-e 's/public final class R {/public partial class Resource {/' \
	-e 's/public static final class anim {/public partial class Animation {/' \
	-e 's/public static final class attr {/public partial class Attribute {/' \
	-e 's/public static final class \([a-z]\)\([a-z]*\) {/public partial class \u\1\2 {/' \
	-e 's/public static final int \([A-Za-z0-9_]*\)=\(0x[0-9a-f]*\);/public const int \1 = \2;/'
  echo "}"; } > "$out/Resource.g.cs"
