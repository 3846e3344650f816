#!/usr/bin/env python3
"""Stand-ins for the Windows command-line tools the programs start (not part of the product).

One script, called under the tool's name (the other names are links to it):
  robocopy        copies, moves and mirrors for real, for the switches the programs pass
                  (/e /s /move /mov /mir /purge /log:/log+: /tee, file filters)
  SetACL.exe      ACLs can't be had here: reports the folders whose inherited rights it would reset
  powershell.exe  runs no PowerShell: records the command it was given
  cmd.exe         runs the one command the programs give it: /C rd /S /Q <folder>
  net             net user <name> <password>: sets a local account's password (the file local-users)
Windows paths are read as PLAN's working folder holds them: backslashes become slashes and the
drive "D:" is the folder "D:" under $WINDRIVES (default: the working folder).
"""
import fnmatch, os, re, shutil, sys, time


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


def setacl(args):
    options = dict(zip(args[0::2], args[1::2]))
    folder = options.get('-on', '')
    out = ['SetACL %s  -ot %s -actn %s -rst %s' % (folder, options.get('-ot'), options.get('-actn'), options.get('-rst'))]
    if os.path.isdir(path(folder)):
        for here, dirs, files in os.walk(path(folder)):
            out += ['  would reset (inherit only): ' + os.path.join(here, n) for n in dirs + files]
    else:
        out.append('  not found: ' + folder)
    log(options.get('-log'), out)
    print('\n'.join(out))
    return 0


def powershell(args):
    line = '%s powershell %s' % (time.strftime('%Y-%m-%dT%H:%M:%S'), ' '.join(args))
    log(os.environ.get('POWERSHELL_LOG', r'D:\obvoTix\Logs\powershell.txt'), [line])
    print(line)
    return 0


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
