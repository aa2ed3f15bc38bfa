#!/usr/bin/env python3
"""Gateway copies 034/035/036: index every top-level type (namespace, name, members, tokens) and pick one
file per class, the fullest copy (most members, then most code), at file level (a file holding several
classes is kept or left out whole). Run from the repo root: python3 034_ZalmevikDirectAuditGatewayDataba/PickCopies.py
Writes /tmp/gw/index.json and /tmp/gw/pick2.json (keep list); gen step prints the left-out files."""
import re, os, sys, json, collections
ROOT = sys.argv[1] if len(sys.argv) > 1 else '/work/main'  # the first commit's files, before any mend
PARTS = ['034_ZalmevikDirectAuditGatewayDataba', '035_ZalmevikDirectAuditGatewayDataba', '036_ZalmevikDirectAuditGatewayDataba']
TOK = re.compile(r'''@"(?:[^"]|"")*"|\$?"(?:\\.|[^"\\])*"|'(?:\\.|[^'\\])*'|//[^\n]*|/\*.*?\*/|\#[^\n]*|[A-Za-z_@][A-Za-z0-9_]*|\d[\w.]*|==|!=|<=|>=|=>|&&|\|\||\S''', re.S)
TYPEKW = {'class', 'struct', 'enum', 'interface', 'delegate'}
MODS = {'public','private','protected','internal','static','sealed','abstract','partial','unsafe','new','readonly','ref'}
def tokens(src):
    out = []
    for t in TOK.findall(src):
        if t.startswith('//') or t.startswith('/*') or t.startswith('#'): continue
        out.append(t)
    return out

def parse(path):
    src = open(path, encoding='utf-8-sig', errors='replace').read()
    toks = tokens(src)
    types = []  # (fqname, kind, partial, tokcount, members)
    stack = []  # entries: ('ns', name) | ('type', rec) | ('blk', None)
    pending = None  # what the next '{' opens
    i = 0
    n = len(toks)
    while i < n:
        t = toks[i]
        if t == 'namespace':
            j = i + 1; name = []
            while toks[j] not in ('{', ';'): name.append(toks[j]); j += 1
            if toks[j] == ';':
                stack.append(('fns', ''.join(name)))
                i = j + 1; continue
            pending = ('ns', ''.join(name)); i = j; continue
        if t in TYPEKW and (i == 0 or toks[i-1] not in ('.',)) and not (t in ('class','struct') and i > 0 and toks[i-1] in ('where', ':', ',', '<', '(' )):
            # generic constraint "where T : class" -> skip
            if i > 0 and toks[i-1] in (':', ','): i += 1; continue
            j = i + 1
            name = toks[j] if j < n else '?'
            if t == 'delegate':
                # delegate Ret Name(...)
                k = j
                while k < n and toks[k] != '(' : k += 1
                name = toks[k-1]
                if not any(s[0] == 'type' for s in stack):
                    types.append({'name': nsname(stack) + '.' + name, 'kind': 'delegate', 'partial': False, 'toks': 0, 'members': set(), 'start': i})
                i = k; continue
            # arity
            k = j + 1; arity = 0
            if k < n and toks[k] == '<':
                depth = 0; arity = 1
                while True:
                    if toks[k] == '<': depth += 1
                    elif toks[k] == '>': depth -= 1
                    elif toks[k] == ',' and depth == 1: arity += 1
                    k += 1
                    if depth == 0: break
            m = i - 1; partial = False
            while m >= 0 and (toks[m] in MODS or toks[m] == ']'):
                if toks[m] == 'partial': partial = True
                if toks[m] == ']':
                    d = 0
                    while True:
                        if toks[m] == ']': d += 1
                        elif toks[m] == '[': d -= 1
                        m -= 1
                        if d == 0: break
                    continue
                m -= 1
            while k < n and toks[k] not in ('{', ';'): k += 1
            if k < n and toks[k] == ';': i = k + 1; continue
            full = name + ('`%d' % arity if arity else '')
            pending = ('type', {'name': full, 'kind': t, 'partial': partial, 'start': i})
            i = k; continue
        if t == '{':
            if pending:
                kind, v = pending
                if kind == 'ns':
                    stack.append(('ns', v))
                else:
                    outer = [s for s in stack if s[0] == 'type']
                    if outer:
                        v['name'] = outer[-1][1]['name'] + '+' + v['name']
                    else:
                        v['name'] = nsname(stack) + '.' + v['name']
                    v['members'] = set(); v['open'] = i
                    stack.append(('type', v))
                pending = None
            else:
                stack.append(('blk', None))
            i += 1; continue
        if t == '}':
            if stack:
                s = stack.pop()
                if s[0] == 'type':
                    rec = s[1]
                    rec['toks'] = i - rec['start']
                    # members: identifiers followed by ( , = ; or enum commas at type body depth
                    types.append(rec)
            i += 1; continue
        if t == '[':
            d = 0
            while i < n:
                if toks[i] == '[': d += 1
                elif toks[i] == ']': d -= 1
                i += 1
                if d == 0: break
            continue
        # member detection: identifier at depth directly inside a type
        if stack and stack[-1][0] == 'type' and re.match(r'[A-Za-z_]\w*$', t) and i + 1 < n and toks[i+1] in ('(', '=', ';', ',', '{', '}', '=>') and t not in MODS and t not in ('get','set','return'):
            if not (i > 0 and toks[i-1] == '.'):
                stack[-1][1]['members'].add(t)
        i += 1
    return types, len(toks)

def nsname(stack):
    return '.'.join(s[1] for s in stack if s[0] in ('ns', 'fns')) or '<global>'

index = collections.defaultdict(list)
files = {}
for p in PARTS:
    base = os.path.join(ROOT, p, 'src')
    for dp, dn, fn in os.walk(base):
        for f in sorted(fn):
            if not f.endswith('.cs'): continue
            path = os.path.join(dp, f)
            rel = os.path.relpath(path, ROOT)
            try:
                ts, nt = parse(path)
            except Exception as e:
                print('PARSE FAIL', rel, e, file=sys.stderr); continue
            files[rel] = {'types': [], 'ntok': nt}
            for t in ts:
                rec = {'file': rel, 'part': p[:3], 'kind': t['kind'], 'partial': t['partial'], 'toks': t['toks'], 'members': sorted(t['members'])}
                index[t['name']].append(rec)
                files[rel]['types'].append(t['name'])
os.makedirs('/tmp/gw', exist_ok=True)
json.dump({'index': index, 'files': files}, open('/tmp/gw/index.json', 'w'), indent=1, default=list)
print(len(files), 'files', len(index), 'types')

# ---- pick ----
import os
os.makedirs('/tmp/gw', exist_ok=True)
d = json.load(open('/tmp/gw/index.json'))
idx, files = d['index'], d['files']
FRAMEWORK_NS = 'Zalmevik.DirectAudit.Common.SqlClr.'
# fullness of each (type, part): members of the type and all nested types, then tokens
def fullness(tname, part):
    m = set(); toks = 0
    for k, recs in idx.items():
        if k == tname or k.startswith(tname + '+'):
            for r in recs:
                if r['part'] == part:
                    m |= set((k[len(tname):], x) for x in r['members'])
                    if k == tname: toks += r['toks']
    return (len(m), toks)
top = {k: v for k, v in idx.items() if '+' not in k}
# units: files joined by partial types of the same part
parent = {f: f for f in files}
def find(f):
    while parent[f] != f: f = parent[f]
    return f
for k, recs in top.items():
    byp = collections.defaultdict(set)
    for r in recs: byp[r['part']].add(r['file'])
    for p, fs in byp.items():
        fs = sorted(fs)
        for f in fs[1:]: parent[find(f)] = find(fs[0])
units = collections.defaultdict(set)
for f in files: units[find(f)].add(f)
unit_types = {u: set(t for f in fs for t in files[f]['types'] if '+' not in t) for u, fs in units.items()}
unit_part = {u: u[:3] for u in units}
F = {}
for k, recs in top.items():
    for p in set(r['part'] for r in recs): F[(k, p)] = fullness(k, p)
FW = lambda t: t.startswith(FRAMEWORK_NS)
S = set(units)
FORCE_OUT = [u for u in units if u.endswith('Common/SqlClr/Script.cs')]
# Same members in another copy, and this copy uses names no part declares (SqlFacet sizes, [Column] on parameters).
FORCE_OUT += ['036_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/%s.cs' % n for n in
    'SessionGetSummary SessionGetSummaryV2 AuditTrailEventDespool'.split()] + ['034_ZalmevikDirectAuditGatewayDataba/src/Query/TargetTypes/UnixAudit.cs', '034_ZalmevikDirectAuditGatewayDataba/src/Query/TargetTypes/WindowsAudit.cs'] + ['034_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/%s.cs' % n for n in 'CreationTimeGet InstallationPermissionRemove InstallationPermissionSet LicenseAdd LicenseExists LicenseList LicenseRemove ManagementDatabaseList CommandDetailReportEventGet'.split()]
# 034 Tables/Tables.cs: its only own classes (WashEvent, WashSession) were moved to Tables/WashTables.cs; the rest are fuller in 035.
FORCE_OUT += ['034_ZalmevikDirectAuditGatewayDataba/src/Tables/Tables.cs']
# Copies that name members no part declares, where another copy has as many members.
FORCE_OUT += ['036_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/AuditStoreDatabase.cs',
    '035_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/AuditTrailEventAdd.cs',
    '034_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/PublicationAdd.cs',
    '034_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/UnixSessionGetFrames.cs',
    '035_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/AuditStoreDatabaseAdd.cs',
    '035_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/ManagementDatabaseAdditionalConnectionParametersUpdate.cs',
    '035_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/StoredProcedures.cs',
    '036_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/AuditTrailEventList.cs',
    '036_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/AuditTrailEventUtil.cs']
S -= set(FORCE_OUT)
def copies(t, S): return [u for u in S if t in unit_types[u]]
must = set(u for u in units if any(len(copies(t, S)) == 1 and not FW(t) for t in unit_types[u]))
print('must', len(must))
conf = []
for t in top:
    c = [u for u in copies(t, S) if u in must]
    if len(c) > 1: conf.append((t, c))
for t, c in conf: print('CONFLICT', t, c)
print('script in must', [u for u in must if 'SqlClr' in u])
# remove units conflicting with must units
for u in list(S):
    if u in must: continue
    if any(len([v for v in copies(t, S) if v in must]) for t in unit_types[u]):
        S.discard(u)
removed = {}
def best(t, S):
    c = [F[(t, unit_part[u])] for u in copies(t, S)]
    return max(c) if c else None
while True:
    dup = [t for t in top if len(copies(t, S)) > 1]
    if not dup: break
    cands = set()
    for t in dup:
        for u in copies(t, S):
            if u not in must and all(len(copies(x, S)) > 1 for x in unit_types[u]): cands.add(u)
    if not cands: print('STUCK', dup); break
    def loss(u):
        l = 0; S2 = S - {u}
        for x in unit_types[u]:
            b1, b2 = best(x, S), best(x, S2)
            l += (b1[0] - b2[0]) * 10000 + (b1[1] - b2[1])
        return (l, -len(unit_types[u]), u)
    u = min(cands, key=loss)
    S.discard(u)
missing = [t for t in top if not copies(t, S)]
print('missing', missing)
keep = sorted(f for u in S for f in units[u])
print('keep', len(keep), collections.Counter(f[:3] for f in keep))
# report per type: chosen copy vs best copy overall
worse = []
for t in top:
    c = copies(t, S)
    if not c: continue
    ch = F[(t, unit_part[c[0]])]
    allb = max((F[(t, p)], p) for p in set(r['part'] for r in top[t]))
    if allb[0] > ch: worse.append((t, unit_part[c[0]], ch, allb))
for w in worse: print('NOTBEST', w)
json.dump({'keep': keep, 'S': sorted(S)}, open('/tmp/gw/pick2.json', 'w'), indent=1)

# ---- project: the csproj and LEFT_OUT.md ----
json.dump({'keep': keep, 'S': sorted(S)}, open('/tmp/gw/pick2.json', 'w'), indent=1)
import json, collections, os
d = json.load(open('/tmp/gw/index.json')); idx = d['index']; files = d['files']
keep = set(json.load(open('/tmp/gw/pick2.json'))['keep'])
P = {'034': '034_ZalmevikDirectAuditGatewayDataba', '035': '035_ZalmevikDirectAuditGatewayDataba', '036': '036_ZalmevikDirectAuditGatewayDataba'}
FWFILES = {'035_ZalmevikDirectAuditGatewayDataba/src/Zalmevik/DirectAudit/Common/SqlClr/' + f for f in ['SqlTrace.cs','DbConnectionTimeoutException.cs','ExecuteAs.cs','Script.cs']} | {'036_ZalmevikDirectAuditGatewayDataba/src/Zalmevik/DirectAudit/Common/SqlClr/EnumsAndAttributes.cs'}
keep -= FWFILES
import os
# Fullest copies that still name members no part declares (first compiler error of each).
BLOCKED = {
 "034_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/AuditTrailEventList.cs": "CS0117: 'ErrorState' does not contain a definition for 'Error'",
 "034_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/ManagementDatabaseAdditionalConnectionParametersUpdate.cs": "CS0103: The name 'CanChangeManagementDatabaseProperties' does not exist in the current context",
 "035_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/AuditStoreDatabaseAddV1.cs": "CS0117: 'ErrorState' does not contain a definition for 'AuditstoreAPIVersion1'",
 "035_ZalmevikDirectAuditGatewayDataba/src/StoredProcedures/UnixSessionGetFirstFrame.cs": "CS0103: The name 'SessionProperty' does not exist in the current context (no part declares SessionProperty.UNKNOWN_SESSION_DATE_TIME; the 034 copy needs it too)"
}
keep -= set(BLOCKED)
# where is the kept copy of each type
kept_in = {}
for f in sorted(keep | set(BLOCKED)):
    for t in files[f]['types']:
        if '+' not in t: kept_in[t] = f
rows = []
for f in sorted(files):
    if f in keep: continue
    if f in BLOCKED:
        rows.append((f, 'blocked', 'needs ' + BLOCKED[f])); continue
    if f in FWFILES:
        rows.append((f, 'framework', 'Common.SqlClr copy; the framework (032 SqlClrFramework.props) builds the kept copy'))
        continue
    ts = [t for t in files[f]['types'] if '+' not in t]
    where = sorted(set(kept_in.get(t, '?')[:3] for t in ts))
    if f.endswith('034_ZalmevikDirectAuditGatewayDataba/src/Tables/Tables.cs'):
        rows.append((f, '035,?', 'its own classes moved to 034 Tables/WashTables.cs; fuller copy of the others in 035'))
        continue
    rows.append((f, ','.join(where), 'fuller copy in ' + ', '.join(sorted(set(kept_in.get(t, '?') for t in ts)))))
with open('034_ZalmevikDirectAuditGatewayDataba/LEFT_OUT.md', 'w') as md:
    md.write('# GatewayDatabase: files left out of the build\n\n034, 035 and 036 are three parallel copies of the GatewayDatabase assembly; the project\n`034_ZalmevikDirectAuditGatewayDataba.csproj` builds each class once, from its fullest copy\n(`PickCopies.py`: most members, then most code, picked per file; a copy naming members no part\ndeclares gives way to another copy with as many members). Rows "fuller copy in ..." are the other\ncopies; rows "not yet mended" are the only or fullest copies still to be mended.\n\n| file | reason |\n|---|---|\n')
    for fn, w, r in rows:
        if r.startswith('needs '): r = 'not yet mended: ' + r[6:].replace('|', '/')
        md.write('| %s | %s |\n' % (fn, r))
out = []
out.append('<Project Sdk="Microsoft.NET.Sdk">')
out.append('  <!-- The GatewayDatabase (management database) SQL CLR assembly (host: SQL Server), built from the three\n       parallel copies 034, 035 and 036 (035 and 036 have no project of their own). Each class is built once,\n       from its fullest copy (most members, then most code; see PickCopies.py); the other copies are removed below. -->')
out.append('  <PropertyGroup>\n    <AssemblyName>Zalmevik.DirectAudit.GatewayDatabase</AssemblyName>\n    <RootNamespace>Zalmevik.DirectAudit.GatewayDatabase</RootNamespace>\n  </PropertyGroup>')
out.append('  <ItemGroup>')
by = collections.defaultdict(list)
for f, w, r in rows:
    if f.startswith(P['034']) and w != 'blocked': by[w].append(f)
for w in sorted(by):
    if w == '035,?':
        out.append('    <!-- Its own classes (WashEvent, WashSession) were moved to Tables/WashTables.cs; the fuller copy of the others is in 035. -->')
    else:
        out.append('    <!-- A fuller copy of each class here is in ' + ' and '.join(w.split(',')) + ' -->')
    for f in by[w]: out.append('    <Compile Remove="%s" />' % f[len(P['034'])+1:])
for p in ('035', '036'):
    ks = sorted(f for f in keep if f.startswith(P[p]))
    out.append('    <!-- The classes whose fullest copy is in %s. -->' % p)
    for f in ks: out.append('    <Compile Include="../%s" />' % f)
if BLOCKED:
    out.append('    <!-- Fullest copies left out for now: they name members that no part declares (see LEFT_OUT.md). -->')
    for f in sorted(BLOCKED):
        out.append('    <Compile Remove="%s" />' % (f[len(P['034'])+1:] if f.startswith(P['034']) else '../' + f))
out.append('  </ItemGroup>')
out.append('  <ItemGroup>')
out.append('    <!-- The templates SqlScripts reads, and the audit event catalogue SqlScript reads. -->')
out.append('    <EmbeddedResource Include="../035_ZalmevikDirectAuditGatewayDataba/src/Sql/*.sql" LogicalName="Zalmevik.DirectAudit.GatewayDatabase.Sql.%(Filename)%(Extension)" />')
out.append('    <EmbeddedResource Include="../035_ZalmevikDirectAuditGatewayDataba/src/AuditTrailEvents.xml" LogicalName="Zalmevik.DirectAudit.GatewayDatabase.AuditTrailEvents.xml" />')
out.append('  </ItemGroup>')
out.append('  <Import Project="../032_ZalmevikDirectAuditCommonSqlClr/SqlClrFramework.props" />')
out.append('</Project>')
open('034_ZalmevikDirectAuditGatewayDataba/034_ZalmevikDirectAuditGatewayDataba.csproj', 'w').write('\n'.join(out) + '\n')
print(len(rows), 'left out')
