#!/usr/bin/env bash
# Builds the launcher and runs it under Mono on its own Xvfb display, one case a job.
set -u
cd "$(dirname "$0")/.."
passed=0
failed=0
work=$(mktemp -d)
home="$work/home"
app="$PWD/out"
log="$home/.local/share/FPSForge/launcher.log"

check()
{
    if [ "$2" = "$3" ]
    then
        passed=$((passed + 1))
    else
        failed=$((failed + 1))
        echo "FAIL $1: expected [$3], got [$2]"
    fi
}

# starts the launcher with the given options; sets $output and $code
launch()
{
    output=$(HOME="$home" mono "$app/FPSForge.exe" "$@" 2>/dev/null)
    code=$?
}

# a refused start: answers the message box, then checks exit code 1 and the logged message
refused()
{
    name=$1
    message=$2
    shift 2
    rm -f "$log"
    HOME="$home" mono "$app/FPSForge.exe" "$@" > /dev/null 2>&1 &
    pid=$!
    for attempt in $(seq 100)
    do
        window=$(xdotool search --name "^Otimized by Garvedex$" 2>/dev/null | head -n 1)
        [ -n "$window" ] && break
        sleep 0.2
    done
    [ -n "$window" ] && xdotool key --window "$window" Return 2> /dev/null
    wait "$pid"
    code=$?
    check "$name: exit code" "$code" 1
    check "$name: log" "$(grep -cF "$message" "$log" 2>/dev/null)" 1
}

dotnet build src -o out > "$work/build.log" 2>&1 || { cat "$work/build.log"; echo "0 passed, 1 failed"; exit 1; }

if [ ! -x .tools/pwsh ]
then
    dotnet tool install --tool-path .tools PowerShell --version 7.6.10 > /dev/null
fi
check "script parameters" "$(.tools/pwsh -NoProfile -Command '(Get-Command ./src/FPSForge.ps1).Parameters.Keys -join " "')" "SmokeTest ScreenshotPath PreviewView"

Xvfb -displayfd 1 -screen 0 1024x768x24 > "$work/display" 2> /dev/null &
xvfb=$!
trap 'kill $xvfb; rm -rf "$work"' EXIT
while [ ! -s "$work/display" ]
do
    sleep 0.1
done
export DISPLAY=":$(cat "$work/display")"

launch
check "plain start" "$code $output" "0 $app/FPSForge.ps1"

launch --smoke-test --screenshot shot.png --preview-view history
check "smoke test" "$code $output" "0 $app/FPSForge.ps1 -SmokeTest -ScreenshotPath $PWD/shot.png -PreviewView history"

refused "installed, not registered" "Instale o Otimized by Garvedex novamente" --installed

key="$home/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/uninstall/{f4ecac04-9d1a-44b6-92c0-843334c57bc7}_is1"
mkdir -p "$key"
echo "<values><value name=\"InstallLocation\" type=\"string\">$app/</value></values>" > "$key/values.xml"
launch --installed
check "installed, registered" "$code $output" "0 $app/FPSForge.ps1"

refused "unknown option" "Parâmetro não reconhecido: --fast" --fast
refused "unknown view" "Tela de prévia não reconhecida: Graphs" --smoke-test --preview-view Graphs
refused "screenshot alone" "Use --screenshot apenas com --smoke-test." --screenshot shot.png
refused "view alone" "Use --preview-view apenas com --smoke-test." --preview-view Help
mv out/FPSForge.ps1 "$work/"
refused "script missing" "Os arquivos do aplicativo estão incompletos." --smoke-test
mv "$work/FPSForge.ps1" out/

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
