echo The sample fixpack 1 is needed
exit 0
