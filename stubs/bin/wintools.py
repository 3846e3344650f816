#!/usr/bin/env python3
"""Stand-ins for the Windows command-line tools the programs start (not part of the product).

One script, called under the tool's name (the other names are links to it):
  robocopy        copies, moves and mirrors for real, for the switches the programs pass
                  (/e /s /move /mov /mir /purge /log:/log+: /tee, file filters)
  SetACL.exe      -actn rstchldrn: drops the explicit rules the NTFS rights stand-in's store keeps
                  below the folder, so that they inherit again, and reports each entry it reset
  powershell.exe  records the command it was given and runs it with PowerShell (the .NET tool pwsh
                  that run.sh installs under work/tools)
  cmd.exe         runs the one command the programs give it: /C rd /S /Q <folder>
  net             net user <name> <password>: sets a local account's password (the file local-users)
Windows paths are read as PLAN's working folder holds them: backslashes become slashes and the
drive "D:" is the folder "D:" under $WINDRIVES (default: the working folder).
"""
import fnmatch, os, re, shutil, subprocess, sys, time


def path(p):
    p = p.replace('\\', '/')
    if re.match(r'^[A-Za-z]:/', p) and os.environ.get('WINDRIVES'):
        p = os.path.join(os.environ['WINDRIVES'], p)
    return os.path.normpath(p)


def log(file, lines, append=True):
    if file:
        os.makedirs(os.path.dirname(path(file)) or '.', exist_ok=True)
        with open(path(file), 'a' if append else 'w') as f:
            f.writelines(l + '\n' for l in lines)


def robocopy(args):
    flags = [a.lower() for a in args if a.startswith('/')]
    names = [a for a in args if not a.startswith('/')]
    src, dst, specs = path(names[0]), path(names[1]), names[2:] or ['*.*']
    recurse = '/e' in flags or '/s' in flags or '/mir' in flags
    move_files = '/move' in flags or '/mov' in flags
    purge = '/mir' in flags or '/purge' in flags
    logfile = next((a.split(':', 1)[1] for a in args if a.lower().startswith(('/log:', '/log+:'))), None)
    out = ['robocopy ' + ' '.join(args)]
    copied = 0
    if os.path.isdir(src):
        # Extras are what the destination holds beyond the source as it was before the copy.
        if purge and os.path.isdir(dst):
            for here, dirs, files in os.walk(dst, topdown=False):
                rel = os.path.relpath(here, dst)
                for name in files:
                    if not os.path.exists(os.path.join(src, rel, name)):
                        os.remove(os.path.join(here, name))
                        out.append('  *EXTRA File ' + os.path.join(rel, name))
                for name in dirs:
                    if not os.path.isdir(os.path.join(src, rel, name)):
                        shutil.rmtree(os.path.join(here, name))
                        out.append('  *EXTRA Dir ' + os.path.join(rel, name))
        for here, dirs, files in os.walk(src, topdown=True):
            rel = os.path.relpath(here, src)
            target = os.path.normpath(os.path.join(dst, rel))
            os.makedirs(target, exist_ok=True)
            for name in files:
                if any(fnmatch.fnmatch(name, s) or s == '*.*' for s in specs):
                    shutil.copy2(os.path.join(here, name), os.path.join(target, name))
                    out.append('  ' + os.path.join(rel, name))
                    copied += 1
                    if move_files:
                        os.remove(os.path.join(here, name))
            if not recurse:
                dirs[:] = []
        if '/move' in flags and recurse:
            for here, dirs, files in os.walk(src, topdown=False):
                if not os.listdir(here):
                    os.rmdir(here)
    else:
        out.append('  source folder does not exist: ' + names[0])
    log(logfile, out, any(a.lower().startswith('/log+:') for a in args))
    if '/tee' in flags or not logfile:
        print('\n'.join(out))
    return 1 if copied else 0


def rights_key(p):
    """A path as the NTFS rights stand-in keys it: from its drive on, one backslash between names."""
    p = re.sub(r'\\+', r'\\', p.replace('/', '\\'))
    drive = p.rfind(':\\')
    return (p[drive - 1:] if drive > 0 else p).rstrip('\\')


def reset_children(folder):
    """Drops the explicit rules stored for every path below the folder (owners stay), under the store's lock."""
    store = os.environ.get('NTFS_RIGHTS') or os.path.join(os.environ.get('WINDRIVES', '.'), 'ntfs-rights.txt')
    below = rights_key(folder).lower() + '\\'
    while True:
        try:
            lock = os.open(store + '.lock', os.O_CREAT | os.O_EXCL | os.O_WRONLY)
            break
        except FileExistsError:
            try:
                if os.path.getmtime(store + '.lock') < time.time() - 30:
                    os.remove(store + '.lock')
            except OSError:
                pass
            time.sleep(0.01)
    try:
        if os.path.exists(store):
            lines = [l.rstrip('\n').split('\t') for l in open(store, encoding='utf-8') if l.strip()]
            with open(store, 'w', encoding='utf-8') as f:
                f.writelines('\t'.join(l[:2] if l[0].lower().startswith(below) else l) + '\n' for l in lines)
    finally:
        os.close(lock)
        os.remove(store + '.lock')


def setacl(args):
    options = dict(zip(args[0::2], args[1::2]))
    folder = options.get('-on', '')
    out = ['SetACL %s  -ot %s -actn %s -rst %s' % (folder, options.get('-ot'), options.get('-actn'), options.get('-rst'))]
    if os.path.isdir(path(folder)):
        # rstchldrn: every object below the folder loses its explicit rules and inherits again.
        reset_children(os.path.realpath(path(folder)))
        for here, dirs, files in os.walk(path(folder)):
            out += ['  reset (inherit only): ' + os.path.join(here, n) for n in dirs + files]
    else:
        out.append('  not found: ' + folder)
    log(options.get('-log'), out)
    print('\n'.join(out))
    return 0


# Run first in PowerShell: each drive of the working folder ("D:" as a PowerShell drive on a link
# without the colon, as a root holding "D:" reads D:\x as .../D:/D:/x), and a .exe the script starts
# runs under Mono.
PRELUDE = """$ExecutionContext.InvokeCommand.PreCommandLookupAction = {
    param($name, $lookup)
    if ($name -like '*.exe' -and (Test-Path -LiteralPath $name -PathType Leaf)) {
        $exe = (Resolve-Path -LiteralPath $name).ProviderPath
        $lookup.CommandScriptBlock = { & mono $exe @args }.GetNewClosure()
    }
}
"""


def powershell(args):
    line = '%s powershell %s' % (time.strftime('%Y-%m-%dT%H:%M:%S'), ' '.join(args))
    log(os.environ.get('POWERSHELL_LOG', r'D:\obvoTix\Logs\powershell.txt'), [line])
    print(line)
    windrives = os.environ.get('WINDRIVES', '.')
    prelude = PRELUDE
    for drive in sorted(d for d in os.listdir(windrives) if re.match(r'^[A-Za-z]:$', d)):
        link = os.path.join(windrives, 'drives', drive[0])
        if not os.path.islink(link):
            os.makedirs(os.path.dirname(link), exist_ok=True)
            os.symlink(os.path.join(windrives, drive), link)
        prelude += "New-PSDrive -Name %s -PSProvider FileSystem -Root '%s' | Out-Null\n" % (drive[0], link)
    # The switches before -Command stay; the command (the rest) runs after the prelude.
    at = next((i for i, a in enumerate(args) if a.lower() == '-command'), len(args))
    pwsh = os.path.join(windrives, 'tools', 'pwsh')
    return subprocess.call([pwsh if os.path.exists(pwsh) else 'pwsh'] + args[:at] + ['-Command', prelude + ' '.join(args[at + 1:])])


def cmd(args):
    words = [a for a in args if a.lower() not in ('/c', '/s', '/q')]
    if not words or words[0].lower() not in ('rd', 'rmdir'):
        print('cmd stand-in: only rd /S /Q is supported: ' + ' '.join(args), file=sys.stderr)
        return 1
    folder = path(' '.join(words[1:]).strip('"'))
    if not os.path.isdir(folder):
        print('Das System kann die angegebene Datei nicht finden.', file=sys.stderr)
        return 2
    shutil.rmtree(folder)
    return 0


def net(args):
    if len(args) != 3 or args[0].lower() != 'user':
        print('net stand-in: only net user <name> <password> is supported', file=sys.stderr)
        return 1
    users = path(os.path.join(os.environ.get('WINDRIVES', '.'), 'local-users'))
    accounts = dict(l.rstrip('\n').split('=', 1) for l in open(users)) if os.path.exists(users) else {}
    accounts[args[1].lower()] = args[2]
    log(users, ['%s=%s' % a for a in accounts.items()], append=False)
    print('Der Befehl wurde erfolgreich ausgeführt.')
    return 0


tool = os.path.basename(sys.argv[0]).lower()
sys.exit({'robocopy': robocopy, 'robocopy.exe': robocopy, 'setacl.exe': setacl,
          'powershell.exe': powershell, 'cmd.exe': cmd, 'net': net}[tool](sys.argv[1:]))
