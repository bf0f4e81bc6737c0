#!/usr/bin/env bash
# Starts TeltaTro.exe as a host does, with the stand-ins of stubs/: a Wine prefix (out/wineprefix),
# the portal stand-in on 127.0.0.1:8642 with an account and three reports (out/site), the script in
# place, a login file and two claim files; then shows what the agent wrote and what the site holds.
# Needs a display: xvfb-run -a bash run-agent.sh
set -eu
cd "$(dirname "$0")"
root=$PWD
export WINEPREFIX="$root/out/wineprefix" WINEDEBUG=-all
dotnet publish TeltaTro.csproj -c Release -o out/agent
dotnet build stubs/Portal -c Release -o out/portal
[ -d "$WINEPREFIX" ] || WINEDLLOVERRIDES="mscoree=d;mshtml=d" wineboot -i

rm -rf out/site && mkdir -p out/site/reports
echo "clinic secret" > out/site/accounts.txt
for report in R1001.997 R1002.835RSP R1003.U277; do echo "report $report" > "out/site/reports/$report"; done
dotnet out/portal/Portal.dll out/site 8642 & portal=$!
trap 'kill $portal' EXIT
until curl -s -o /dev/null http://127.0.0.1:8642/prod/login; do sleep 0.5; done

ecs="$WINEPREFIX/drive_c/norrimex/ecs"
rm -rf "$ecs" && mkdir -p "$ecs/Tornevik/upload"
cp script/ECSTornevikScript.ccs "$ecs/Tornevik/"
echo "claim 1" > "$ecs/Tornevik/upload/claims1.837"
echo "claim 2" > "$ecs/Tornevik/upload/claims2.837"
cat > "$ecs/EcsInfo.ccs" <<'XML'
<?xml version="1.0"?>
<WebEcsInfo>
	<Login>clinic</Login>
	<Password>secret</Password>
	<NewPassword></NewPassword>
	<EcsAllowDelete>Y</EcsAllowDelete>
	<RunMode>0</RunMode>
	<TransmitMode>0</TransmitMode>
	<InterfaceMode>1</InterfaceMode>
</WebEcsInfo>
XML
(cd "$ecs" && wine "$root/out/agent/TeltaTro.exe")

for file in WebEcsActivity.ccs WebEcsCapture.ccs WebEcsError.ccs ECSError.ccs webecsdone.ccs; do
	[ -f "$ecs/$file" ] && { echo; echo "== $file"; cat "$ecs/$file"; echo; }
done
echo "== downloaded: $(ls "$ecs/Tornevik/download" | xargs)"
echo "== left to upload: $(ls "$ecs/Tornevik/upload" | xargs)"
echo "== site received: $(ls out/site/received | xargs)"
echo "== site still offers: $(ls out/site/reports | xargs)"
