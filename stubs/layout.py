#!/usr/bin/env python3
"""Lays out a stand-in installation (<dest>/install) and the update server's folder (<dest>/server).

Usage: python3 stubs/layout.py <dest> [--langue F|N|E|D] [--multi] [--newer-updater]
The updater build folder is ../src/bin/Debug/net48 (UPDATER_BUILD_DIR overrides it).
"""
import argparse
import os
import shutil
import sqlite3
import subprocess
import sys
import tempfile
import zipfile

HERE = os.path.dirname(os.path.abspath(__file__))
SRC = os.path.join(HERE, "mercator")
BUILD = os.environ.get("UPDATER_BUILD_DIR") or os.path.join(HERE, "..", "src", "bin", "Debug", "net48")
INSTALLED, NEWER = "10.0.0.48", "10.1.0.48"
LANGUES = {"F": "French", "N": "Nederlands", "E": "English", "D": "Deutsch"}
# name, stand-in source, server version, zip, optional
COMPONENTS = [
    ("Mercator.exe", "Mercator.cs", "10.1.0.0", "0000001001", False),
    ("MercatorUi.dll", "MercatorUi.cs", "10.1.0.0", "0000001002", False),
    ("MercatorTunnel.dll", "MercatorTunnel.cs", "10.1.0.0", "0000001003", False),
    ("MercatorOptional.dll", "MercatorTunnel.cs", "10.1.0.0", "0000001004", True),
]
IDENTIF = ("<NewDataSet><Table><idt_nom>Stand-in company</idt_nom><idt_ad1>1 Example street</idt_ad1>"
           "<idt_ad2 /><idt_cp>1000</idt_cp><idt_ville>Brussels</idt_ville><idt_tva>BE0000000000</idt_tva>"
           "</Table></NewDataSet>")


def build(out_dir, version, name, source, product="Mercator stand-in"):
    attrs = os.path.join(out_dir, "version.cs")
    with open(attrs, "w") as f:
        f.write('using System.Reflection;\n[assembly: AssemblyVersion("%s")]\n[assembly: AssemblyFileVersion("%s")]\n'
                '[assembly: AssemblyProduct("%s")]\n' % (version, version, product))
    target = "exe" if name.endswith(".exe") else "library"
    out = os.path.join(out_dir, name)
    subprocess.run(["mcs", "-nologo", "-target:" + target, "-out:" + out, attrs, os.path.join(SRC, source)], check=True)
    return out


def connection(folder, database):
    with open(os.path.join(folder, "Mercator.connection"), "w") as f:
        f.write("[Mercator]\nSqlServer=(local)\nDatabase=%s\n" % database)


def data_folder(folder, nom_util):
    os.makedirs(folder)
    connection(folder, "mercator.db")
    db = sqlite3.connect(os.path.join(folder, "mercator.db"))
    for table in ("OPTIONS", "PARAMSMEMO", "PARAMS"):
        db.execute("create table %s (type TEXT, valeur TEXT)" % table)
    db.execute("create table VOUCHER (appl TEXT, options TEXT, version TEXT)")
    db.executemany("insert into OPTIONS values (?, ?)",
                   [("NOM_UTIL", nom_util), ("NOM_SITE", "STAND-IN SITE"), ("X_COMPTA", ""), ("INSTALL", "")])
    db.execute("insert into VOUCHER values ('MERCATOR', '', '10.0')")
    db.execute("insert into PARAMSMEMO values ('IDENTIF', ?)", (IDENTIF,))
    db.commit()
    db.close()


def main():
    p = argparse.ArgumentParser()
    p.add_argument("dest")
    p.add_argument("--langue", choices=sorted(LANGUES), default="F")
    p.add_argument("--multi", action="store_true")
    p.add_argument("--newer-updater", action="store_true")
    a = p.parse_args()
    if not os.path.isfile(os.path.join(BUILD, "MercatorUpdater.exe")):
        sys.exit("layout.py: %s not found: build first (dotnet build src/MercatorUpdater.csproj)"
                 % os.path.join(os.path.abspath(BUILD), "MercatorUpdater.exe"))
    dest = os.path.abspath(a.dest)
    if os.path.isdir(dest) and os.listdir(dest) and not os.path.isdir(os.path.join(dest, "install")):
        sys.exit("layout.py: %s is not empty and holds no earlier layout: not wiping it" % dest)
    shutil.rmtree(dest, ignore_errors=True)
    install, server = os.path.join(dest, "install"), os.path.join(dest, "server")
    updates = os.path.join(server, "mercator", "updates")
    shutil.copytree(BUILD, install)
    os.makedirs(updates)

    with tempfile.TemporaryDirectory() as tmp:
        old, new, new32 = os.path.join(tmp, "installed"), os.path.join(tmp, "newer"), os.path.join(tmp, "newer32")
        for folder in (old, new, new32):
            os.makedirs(folder)
        for name, source in [("Mercator.dll", "MercatorDll.cs")] + [c[:2] for c in COMPONENTS]:
            if name != "MercatorOptional.dll":
                shutil.copy(build(old, INSTALLED, name, source), install)
            build(new, NEWER, name, source)
        # The 32-bit build of the core: _Divers.isLimitedTo32Bits reads "32 bits" in its product name.
        build(new32, NEWER, "Mercator.exe", "Mercator.cs", "Mercator stand-in 32 bits")
        rows = []
        for name, _, version, zip_name, optional in COMPONENTS:
            rows.append("<VallavanVersions><name>%s</name><version>%s</version><zip>%s</zip><optional>%s</optional>"
                        "</VallavanVersions>" % (name, version, zip_name, str(optional).lower()))
            for exe_dir, suffix in [(new, ""), (new32, "_32")] if name == "Mercator.exe" else [(new, "")]:
                with zipfile.ZipFile(os.path.join(updates, zip_name + suffix + "_v48.zip"), "w", zipfile.ZIP_DEFLATED) as z:
                    if name == "Mercator.exe":
                        z.write(os.path.join(exe_dir, "Mercator.exe"), "Mercator.exe")
                        z.write(os.path.join(new, "Mercator.dll"), "Mercator.dll")
                        z.writestr("sni.dll", b"stand-in placeholder\n")
                        z.writestr("Mercator.deps.json", '{"runtimeTarget": {"name": ".NETCoreApp,Version=v8.0"}}\n')
                    else:
                        z.write(os.path.join(new, name), name)

    with open(os.path.join(server, "MercatorCoreVersions.ashx"), "w") as f:
        f.write('<?xml version="1.0" standalone="yes"?>\n<NewDataSet>\n%s\n</NewDataSet>\n' % "\n".join(rows))
    with open(os.path.join(updates, "RalmeTia.xml"), "w") as f:
        f.write('<?xml version="1.0"?>\n<RalmeTia><version>%s</version></RalmeTia>\n'
                % ("10.2.0" if a.newer_updater else "10.1.0"))
    shutil.copy(os.path.join(BUILD, "MercatorUpdater.exe"), os.path.join(updates, "MercatorUpdater48.exe"))

    if a.multi:
        dossiers = [("01", "Stand-in dossier 1", os.path.join(install, "data1"), "STAND-IN USER 1"),
                    ("02", "Stand-in dossier 2", os.path.join(install, "data2"), "STAND-IN USER 2")]
        for d in dossiers:
            data_folder(d[2], d[3])
        connection(install, "mercator.db")
        db = sqlite3.connect(os.path.join(install, "mercator.db"))
        db.execute("create table dossiers (id TEXT, nom TEXT, vallavan_rep_data TEXT, isnew TEXT)")
        db.executemany("insert into dossiers values (?, ?, ?, '0')", [d[:3] for d in dossiers])
        db.commit()
        db.close()
        rep_data = dossiers[0][2]
    else:
        rep_data = os.path.join(install, "data")
        data_folder(rep_data, "STAND-IN USER")
    with open(os.path.join(install, "Mercator.vallavan"), "w") as f:
        f.write("[Mercator]\nlangue_def=%s\n%srep_data=%s\n"
                % (LANGUES[a.langue], "enable_multi=1\n" if a.multi else "", rep_data))
    print(install)
    print(server)


if __name__ == "__main__":
    main()
