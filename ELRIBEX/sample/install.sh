#!/bin/bash
# Lays out the sample install under PREFIX (data folder, symbol zips, public documents) and
# writes its HKLM values (elribex.reg) into Mono's registry ($MONO_REGISTRY_PATH, else
# /etc/mono/registry).
set -euo pipefail
prefix=$(realpath -m "${1:?usage: install.sh PREFIX}")
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$prefix/data/symbols" "$prefix/data/Utils" "$prefix/data/Output" "$prefix/data/User" \
         "$prefix/public/FenvalorFSL/Working"
cp -r "$here/data/." "$prefix/data/"
mkdir -p "$prefix/public/FenvalorFSL/Acad/R18_1" && cp "$here/elribex.cuix" "$prefix/public/FenvalorFSL/Acad/R18_1/"
# Each symbol zip named in Symbols2.4.xml holds <SYMBOLNAME>.dwg of its view.
python3 - "$here" "$prefix/data" <<'PY'
import sys, zipfile, xml.etree.ElementTree as ET
here, data = sys.argv[1], sys.argv[2]
for s in ET.parse(data + "/Symbols2.4.xml").getroot():
    for view, attr in (("2d", "Zip2d"), ("3d", "Zip3d")):
        with zipfile.ZipFile(data + "/symbols/" + s.get(attr), "a") as z:
            name = s.get("syn") + ".dwg"
            if name not in z.namelist():
                z.write(here + "/dwg/" + view + "/" + name, name)
PY
key="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/fenvalor/elribex"
mkdir -p "$key"
{
    echo "<values>"
    grep -v '^#' "$here/elribex.reg" | sed "s|@PREFIX@|$prefix|" | while IFS='=' read -r name value; do
        echo "<value name=\"$name\" type=\"string\">$value</value>"
    done
    echo "</values>"
} > "$key/values.xml"
echo "installed in $prefix"
