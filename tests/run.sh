#!/usr/bin/env bash
# Builds the helper and runs each of its jobs as a user would, under Mono and Xvfb, checking what
# it prints. Ends with "N passed, N failed" and a non-zero exit when any test failed.
set -u
cd "$(dirname "$0")/.."
export LANG=C.UTF-8
dotnet build -v q -nologo || exit 1
data="$PWD/tests"
passed=0 failed=0
stderr=$(mktemp)

# run <args>...: runs the helper, keeping its stdout in $out and its exit code in $code.
run() {
    out=$(xvfb-run -a mono bin/Debug/net48/FastChat.exe "$@" 2>"$stderr")
    code=$?
}

# expect <name> <exit code> <pattern>...: passes when the exit code matches and every extended
# regular expression is found in the output (a pattern starting with ! must not be found).
expect() {
    local name=$1 want=$2 pattern ok=1
    shift 2
    [[ $code == "$want" ]] || ok=0
    for pattern in "$@"; do
        if [[ $pattern == !* ]]; then
            grep -Eq -- "${pattern:1}" <<<"$out"$'\n'"$(cat "$stderr")" && ok=0
        else
            grep -Eq -- "$pattern" <<<"$out"$'\n'"$(cat "$stderr")" || ok=0
        fi
    done
    if ((ok)); then
        ((++passed)); echo "ok   $name"
    else
        ((++failed)); echo "FAIL $name (exit $code)"; echo "$out"; cat "$stderr"
    fi
}

run check
expect "check: every PlanChecks case passes" 0 "13 passed, 0 failed" "!FAIL"

run plan 999999 Weixin true text:file:hi "file:image:$data/red.png"
expect "plan: a WeChat mixed reply is one rich step" 0 \
    "^WeChatRich Enter=True BeforePaste=200ms AfterPaste=300ms AfterEnter=300ms: hi \| $data/red.png$"
run plan 999999 QQ false text:file:hi "file:image:$data/red.png" "file:file:$data/a.GIF" "file:video:$data/v.png"
expect "plan: a QQ mixed reply is one step per item" 0 "^PlainText Enter=False .*: hi$" \
    "^BitmapWithFileFallback .*AfterPaste=400ms.*: $data/red.png$" "^FileDrop .*: $data/a.GIF$" "^FileDrop .*: $data/v.png$"
run plan 1 QQ true text:file:https://pan.baidu.com/s/x
expect "plan: a pan.baidu.com link goes by the private format alone" 0 "^WeChatOnly .*: https://pan.baidu.com/s/x$"

run attach Weixin false 800 600 微信
expect "attach: the WeChat main window is accepted" 0 "^accepted$"
run attach Weixin false 800 600 公众号
expect "attach: a WeChat article window is rejected" 0 "^rejected$"

run send now
expect "a bad command prints the usage and exits 2" 2 "^usage:"

png="file:image:$data/red.png" note="file:file:$data/note.txt"
run copy wechatrich text:file:hi "$png" "$note"
expect "copy WeChatRich: private format, text, HTML and file drop" 0 \
    "^WeChat_RichEdit_Format: <RichEdit><Text>hi</Text><Image>$data/red.png</Image><File>$data/note.txt</File></RichEdit>$" \
    "^UnicodeText: hi$" "<div>hi</div><img src=" "^FileDrop: $data/red.png \| $data/note.txt$"
run copy WeChatOnly text:file:https://pan.baidu.com/s/x
expect "copy WeChatOnly: only the private format" 0 "^WeChat_RichEdit_Format: <RichEdit><Text>https://pan.baidu.com/s/x</Text></RichEdit>$" \
    "!UnicodeText" "!HTML Format"
run copy WeWorkRich text:file:hi "$png" "$note"
expect "copy WeWorkRich: HTML, text and the file drop" 0 "<div>hi</div><img src=" "^UnicodeText: hi$" \
    "^FileDrop: $data/red.png \| $data/note.txt$" "!WeChat_RichEdit_Format"
run copy PlainText text:file:a text:file:b
expect "copy PlainText: the texts" 0 "^UnicodeText: a" "^b"
run copy SingleFile "$note"
expect "copy SingleFile: the file drop" 0 "^FileDrop: $data/note.txt$"
run copy FileDrop "$png" "$note"
expect "copy FileDrop: the paths" 0 "^FileDrop: $data/red.png \| $data/note.txt$"
# Mono renders its clipboard only when read, so the bitmap that the writer has disposed reports a
# GDI+ error, which shows a bitmap rather than a file drop went on the clipboard.
run copy BitmapWithFileFallback "$png"
expect "copy BitmapWithFileFallback: a bitmap of a .png" 0 "GDI\+" "!FileDrop"
run copy BitmapWithFileFallback "file:image:$data/note.txt"
expect "copy BitmapWithFileFallback: a file that is no image falls back to the file drop" 0 "^FileDrop: $data/note.txt$"

run copy-mixed text:file:hi "$png"
expect "copy-mixed: text and image as HTML" 0 "<div>hi</div><img src=\"file:///$data/red.png\" />" "^UnicodeText: hi$"
run copy-mixed "$png" "file:video:$data/v.mp4"
expect "copy-mixed: image and video with no text as a two-path file drop" 0 "^FileDrop: $data/red.png \| $data/v.mp4$"
run copy-mixed text:file:
expect "copy-mixed: only an empty text fails" 1 "^clipboard_empty: "

echo "$passed passed, $failed failed"
((failed == 0))
