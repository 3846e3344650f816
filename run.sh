#!/usr/bin/env bash
# Starts one of the programs here, as PLAN.md describes: under Mono, from the working folder
# work/ that holds the D:\ and C:\ trees the programs expect, with the stand-ins of stubs/.
#   ./run.sh build                    build everything (dotnet build BackEnd.slnx)
#   ./run.sh test                     build everything and run all tests
#   ./run.sh RightFix <folder>        001 (console)
#   ./run.sh Ordnernamen_Bereinigung  002 (WinForms; under Xvfb when there is no DISPLAY)
#   ./run.sh Rechte_Bereinigung       018 (WinForms; under Xvfb when there is no DISPLAY)
set -e
here=$(cd "$(dirname "$0")" && pwd)
export WINDRIVES=${WINDRIVES:-$here/work}
export PATH=$here/stubs/bin:$PATH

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
        LD_PRELOAD="$WINDRIVES/winpath.so" xvfb-run -a dotnet test --no-build "$here/BackEnd.slnx"
        ;;
    *)
        setup
        program=$1; shift
        exe=$(ls "$here"/0*/bin/Debug/"$program".exe)
        cd "$WINDRIVES"
        run=(env LD_PRELOAD="$WINDRIVES/winpath.so" mono "$exe" "$@")
        if [ -z "$DISPLAY" ] && grep -q WinExe "$(dirname "$(dirname "$(dirname "$exe")")")"/*.csproj; then
            run=(xvfb-run -a "${run[@]}")
        fi
        exec "${run[@]}"
        ;;
esac
