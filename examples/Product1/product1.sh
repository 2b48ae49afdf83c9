#!/bin/sh
# Primary executable of sample product 1: shows the readme installed beside it.
cat "$(dirname "$0")/readme.txt"
