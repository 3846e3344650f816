#!/usr/bin/env bash
# Starts one of the programs here, as PLAN.md describes: under Mono, with the working folder
# work/ holding the D:\ and C:\ trees the programs expect, and the stand-ins of stubs/.
#   ./run.sh build                    build everything (dotnet build BackEnd.slnx)
#   ./run.sh test                     build everything and run all tests
#   ./run.sh RightFix <folder>        001 (console)
#   ./run.sh Ordnernamen_Bereinigung  002 (WinForms; under Xvfb when there is no DISPLAY)
#   ./run.sh Rechte_Bereinigung       018 (WinForms; under Xvfb when there is no DISPLAY)
#   ./run.sh spfarm <command> ...     the SharePoint stand-in's command line (./run.sh spfarm for its usage)
set -e
here=$(cd "$(dirname "$0")" && pwd)
export WINDRIVES=${WINDRIVES:-$here/work}
export PATH=$here/stubs/bin:$PATH
# The SharePoint stand-in's farm, filled from the site content file when empty.
# Receivers and features are loaded from the parts' build folders.
export SHAREPOINT_FARM=${SHAREPOINT_FARM:-$WINDRIVES/farm} SHAREPOINT_CONTENT=$here/sharepoint/SiteContent.json
export SHAREPOINT_BIN=${SHAREPOINT_BIN:-$(printf '%s:' "$here"/0*/bin/Debug)}

setup() {
    mkdir -p "$WINDRIVES"/D:/MLData/Benutzer/{Schueler,Lehrer} "$WINDRIVES"/D:/MLData/Tausch/_Projekte \
        "$WINDRIVES"/D:/obvoTix/{Apps,SKTools/Ordnernamen-Bereinigung,Logs/Rechte-Bereinigung} "$WINDRIVES"/D:/Skripte/Tools \
        "$WINDRIVES"/D:/{ZuLang,tmp} "$WINDRIVES"/C:/tmp
    gcc -shared -fPIC -O2 -o "$WINDRIVES/winpath.so" "$here/stubs/winpath/winpath.c" -ldl
    ln -sf "$here/stubs/bin/SetACL.exe" "$WINDRIVES/D:/Skripte/Tools/SetACL.exe"
    ln -sf "$here/018_RechteBereinigung/Rechte-Bereinigung.ps1" "$WINDRIVES/D:/Skripte/Rechte-Bereinigung.ps1"
    for exe in "$here"/0*/bin/Debug/*.exe; do ln -sf "$exe" "$WINDRIVES/D:/obvoTix/Apps/"; done
    # Mono's Process.Start reads a started program's path D:\X as /X: the folders programs are started from.
    for dir in Skripte obvoTix; do ln -sfn "$WINDRIVES/D:/$dir" "/$dir"; done
}

case "$1" in
    build) dotnet build "$here/BackEnd.slnx" ;;
    setup) setup ;;
    test)
        dotnet build "$here/BackEnd.slnx"
        setup
        export SHAREPOINT_FARM=$WINDRIVES/testfarm
        rm -rf "$SHAREPOINT_FARM"
        LD_PRELOAD="$WINDRIVES/winpath.so" xvfb-run -a dotnet test --no-build "$here/BackEnd.slnx"
        ;;
    *)
        setup
        program=$1; shift
        exe=$(ls "$here"/0*/bin/Debug/"$program".exe "$here"/stubs/*/*/bin/Debug/"$program".exe 2>/dev/null | head -1)
        run=(env LD_PRELOAD="$WINDRIVES/winpath.so" mono "$exe" "$@")
        if [ -z "$DISPLAY" ] && grep -q WinExe "$(dirname "$(dirname "$(dirname "$exe")")")"/*.csproj; then
            run=(xvfb-run -a "${run[@]}")
        fi
        exec "${run[@]}"
        ;;
esac
