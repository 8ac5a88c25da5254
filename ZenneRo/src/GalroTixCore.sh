#!/bin/sh
# Linux update of the core, run by ZenneRo (installed as /srv/GalrotixAgent/updateShells/GalroTixCore.sh):
# stops TelraVo and SelreLin, moves the download folder's files and subfolders into the install
# folder, removes the emptied download folder and starts TelraVo and SelreLin again.
INSTALL_DIR=/root/GalrotixMpsServicesLinux
DOWNLOAD_DIR=$INSTALL_DIR/download

for name in TelraVo SelreLin; do
    pkill -x "$name" && while pgrep -x "$name" >/dev/null; do sleep 1; done
done

cp -a --remove-destination "$DOWNLOAD_DIR"/. "$INSTALL_DIR"/ && rm -rf "$DOWNLOAD_DIR" && echo "moved $DOWNLOAD_DIR to $INSTALL_DIR"

cd "$INSTALL_DIR" || exit 1
for name in TelraVo SelreLin; do
    if [ -x "./$name" ]; then
        nohup "./$name" >/dev/null 2>&1 &
        echo "started $name"
    fi
done
