# Rechte-Bereinigung: resets the permissions of the chosen share folders so that every child
# inherits again. Started by Rechte_Bereinigung.exe with one switch per folder group; each folder
# is handed to RightFix.exe, which runs SetACL on it and logs to the same folder as this script.
param(
    [bool]$correctionTauschSchularten = $false,
    [bool]$correctionTauschSchulartKlassen = $false,
    [bool]$correctionTauschSchulartKlassenKlasse = $false,
    [bool]$correctionTauschSchulartLehrer = $false,
    [bool]$correctionTauschSchulartSchulweit = $false,
    [bool]$correctionTauschProjekte = $false,
    [bool]$correctionTauschProjekteProjekte = $false,
    [bool]$correctionBenutzerSchueler = $false,
    [bool]$correctionBenutzerSchuelerSchulart = $false,
    [bool]$correctionBenutzerSchuelerSchulartKlasse = $false,
    [bool]$correctionBenutzerSchuelerSchulartKlassenSchueler = $false,
    [string]$filterSchulart = 'empty',
    [string]$filterKlasse = 'empty'
)

$rightFix = 'D:\obvoTix\Apps\RightFix.exe'
$log = 'D:\obvoTix\Logs\Rechte-Bereinigung\Rechte-Bereinigung.txt'

function Subfolders($folders, $filter) {
    foreach ($folder in $folders) {
        Get-ChildItem -LiteralPath $folder -Directory | Where-Object { $filter -eq 'empty' -or $_.Name -eq $filter } | ForEach-Object { $_.FullName }
    }
}

function Reset($folders) {
    foreach ($folder in $folders) {
        Add-Content -LiteralPath $log -Value ("{0} {1}" -f (Get-Date -Format s), $folder)
        & $rightFix $folder
    }
}

$schueler = 'D:\MLData\Benutzer\Schueler'
$schuelerSchularten = @(Subfolders @($schueler) $filterSchulart)
$schuelerKlassen = @(Subfolders $schuelerSchularten $filterKlasse)
if ($correctionBenutzerSchueler) { Reset @($schueler) }
if ($correctionBenutzerSchuelerSchulart) { Reset $schuelerSchularten }
if ($correctionBenutzerSchuelerSchulartKlasse) { Reset $schuelerKlassen }
if ($correctionBenutzerSchuelerSchulartKlassenSchueler) { Reset (Subfolders $schuelerKlassen 'empty') }

$tausch = 'D:\MLData\Tausch'
$tauschSchularten = @(Subfolders @($tausch) $filterSchulart | Where-Object { (Split-Path $_ -Leaf) -ne '_Projekte' })
if ($correctionTauschSchularten) { Reset $tauschSchularten }
if ($correctionTauschSchulartKlassen) { Reset (Subfolders $tauschSchularten 'Klassen') }
if ($correctionTauschSchulartKlassenKlasse) { Reset (Subfolders (Subfolders $tauschSchularten 'Klassen') $filterKlasse) }
if ($correctionTauschSchulartLehrer) { Reset (Subfolders $tauschSchularten 'Lehrer') }
if ($correctionTauschSchulartSchulweit) { Reset (Subfolders $tauschSchularten 'Schulweit') }
if ($correctionTauschProjekte) { Reset @("$tausch\_Projekte") }
if ($correctionTauschProjekteProjekte) { Reset (Subfolders @("$tausch\_Projekte") 'empty') }
